/*
 * Arranges online datapoints into a two-level grouping: first by the managed endpoint access they
 * belong to, then, within each endpoint, by their endpoint context. GetGroupedDataPoints drops
 * null entries and builds one EndPointDataPointCollection per endpoint access. That collection's
 * constructor calls GetContextGroupedDataPoints to form the context groups. Both levels are
 * materialized eagerly, so the results are fixed lists rather than queries evaluated again on each
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal static class DataPointsGrouper
	{
		#region Public Methods

		public static IEnumerable<EndPointDataPointCollection<T>> GetGroupedDataPoints<T>(IEnumerable<T> dataPoints)
			where T : IOnlineDataPoint
		{
			// GroupBy uses the default equality of the endpoint access. A datapoint whose
			// ManagedEndPointAccess is null ends up in a null-keyed group, which the collection
			// constructor rejects with ArgumentNullException.
			return dataPoints.Where(a => a != null).GroupBy(e => e.ManagedEndPointAccess, d => d, (key, g) => new EndPointDataPointCollection<T>(key, g.ToList())).ToArray();
		}

		private static IEnumerable<ContextDataPointCollection<T>> GetContextGroupedDataPoints<T>(IEnumerable<T> dataPoints)
					  where T : IOnlineDataPoint
		{
			// A dictionary keyed by context collects datapoints per context and keeps their input
			// order inside each list. A null Context makes the dictionary lookup throw.
			var dictionary = new Dictionary<DataPointEndPointContext, List<T>>();
			foreach (var item in dataPoints)
			{
				if (item == null)
					continue;
				if (!dictionary.TryGetValue(item.Context, out var list))
				{
					list = new List<T>();
					dictionary.Add(item.Context, list);
				}
				list.Add(item);
			}

			return dictionary.Select(a => new ContextDataPointCollection<T>(a.Key, a.Value)).ToList();
		}

		#endregion Public Methods

		#region Internal Classes

		internal sealed class ContextDataPointCollection<T>
			where T : IOnlineDataPoint
		{
			#region Internal Constructors

			internal ContextDataPointCollection([NotNull] DataPointEndPointContext context, [NotNull] IEnumerable<T> dataPoints)
			{
				Context = context ?? throw new ArgumentNullException(nameof(context));
				DataPoints = dataPoints ?? throw new ArgumentNullException(nameof(dataPoints));
			}

			#endregion Internal Constructors

			#region Public Properties

			public DataPointEndPointContext Context { get; }
			public IEnumerable<T> DataPoints { get; }

			#endregion Public Properties
		}

		internal sealed class EndPointDataPointCollection<T>
		   where T : IOnlineDataPoint
		{
			#region Internal Constructors

			internal EndPointDataPointCollection([NotNull] IManagedEndPointAccess managedEndPointAccess, [NotNull] IEnumerable<T> dataPoints)
			{
				if (dataPoints == null)
				{
					throw new ArgumentNullException(nameof(dataPoints));
				}

				ManagedEndPointAccess = managedEndPointAccess ?? throw new ArgumentNullException(nameof(managedEndPointAccess));
				// Context sub-grouping is done once here, so ContextDataPoints is a fixed list
				// rather than a lazily re-run query.
				ContextDataPoints = GetContextGroupedDataPoints<T>(dataPoints);
			}

			#endregion Internal Constructors

			#region Public Properties

			public IManagedEndPointAccess ManagedEndPointAccess { get; }

			public IEnumerable<ContextDataPointCollection<T>> ContextDataPoints { get; }

			#endregion Public Properties
		}

		#endregion Internal Classes
	}
}
