/*
 * Describes an adapter to its host: identity, publisher, display texts, versions, implementing
 * type, documentation link and sort order. The constructor rejects null for every reference
 * argument, so a base instance never exposes a null property. All members are virtual, so
 * subclasses can override the getters and the extended-property pair. The base class supports no
 * extended properties: HasExtendedProperty answers false and GetExtendedProperty throws, so
 * callers check the former first.
 */
using System;
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public class EndPointAdapterDescription {
		public virtual string AdapterGuid { get; }
		public virtual string Publisher { get; }
		public virtual string DisplayName { get; }
		public virtual string InternalName { get; }
		public virtual IEnumerable<EndPointAdapterLanguageText> Description { get; }
		public virtual Version AdapterVersion { get; }
		public virtual Version InterfaceVersion { get; }
		public virtual Type AdapterType { get; }
		public virtual string DocumentationFileUrl { get; }
		public virtual int SortId { get; }

		/// <summary>
		/// Base answer for every name, including ExtendedPropertyNames.LatestAdapterVersionUrl; a
		/// subclass overrides this to expose properties.
		/// </summary>
		public virtual bool HasExtendedProperty(string propertyName) => false;

		/// <summary>
		/// Throws NotSupportedException naming the property, e.g. "LatestAdapterVersionUrl not
		/// supported"; a null name gives " not supported".
		/// </summary>
		public virtual string GetExtendedProperty(string propertyName) =>
			throw new NotSupportedException(propertyName + " not supported");

		public EndPointAdapterDescription(
			string adapterGuid,
			string publisher,
			string displayName,
			string internalName,
			IEnumerable<EndPointAdapterLanguageText> description,
			Version adapterVersion,
			Version interfaceVersion,
			Type adapterType,
			string documentationFileUrl,
			int sortId
		) {
			// Checks run in parameter order, so when several arguments are null the first one is
			// named in the ArgumentNullException.
			AdapterGuid = adapterGuid ?? throw new ArgumentNullException(nameof(adapterGuid));
			Publisher = publisher ?? throw new ArgumentNullException(nameof(publisher));
			DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
			InternalName = internalName ?? throw new ArgumentNullException(nameof(internalName));
			// An empty enumerable passes; only null is rejected.
			Description = description ?? throw new ArgumentNullException(nameof(description));
			AdapterVersion = adapterVersion ?? throw new ArgumentNullException(nameof(adapterVersion));
			InterfaceVersion = interfaceVersion ?? throw new ArgumentNullException(nameof(interfaceVersion));
			AdapterType = adapterType ?? throw new ArgumentNullException(nameof(adapterType));
			DocumentationFileUrl = documentationFileUrl ?? throw new ArgumentNullException(nameof(documentationFileUrl));
			// SortId is a value type and is stored unchecked, so zero and negative values are
			// accepted.
			SortId = sortId;
		}
	}
}
