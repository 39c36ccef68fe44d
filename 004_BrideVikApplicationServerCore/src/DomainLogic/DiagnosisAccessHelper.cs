/*
 * Reads diagnosis objects through IDiagnosisAccess and flattens their properties into
 * GeneralDiagnosisPropertyData arrays, turning each value into an invariant string plus its full
 * type name. GetServiceDiagnosisDatas drives the main path. It maps each requested service name to
 * a DiagnosisObjectType, fetches that type's root object, and copies the root's properties and one
 * level of children, all filtered by one optional list of property ids. The object-based
 * GetDiagnosisProperties overload does all filtering and conversion. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
internal static class DiagnosisAccessHelper
{
    /// <summary>
    /// Throws on a null name first, but a null diagnosisAccess gives an empty array rather than an
    /// error.
    /// </summary>
    public static GeneralDiagnosisPropertyData[] GetDiagnosisProperties(IDiagnosisAccess diagnosisAccess, DiagnosisObjectType objectType, [NotNull] string name, int[] allowedPropertyIds)
    {
        if (name == null) throw new ArgumentNullException("name");

        if (diagnosisAccess != null)
        {
            return GetDiagnosisProperties(diagnosisAccess.GetRootObject(objectType, name), allowedPropertyIds);
        }

        return new GeneralDiagnosisPropertyData[0];
    }

    public static void ClearDiagnosisData(IDiagnosisAccess diagnosisAccess, DiagnosisObjectType diagnosisObjectType, string diagnosisObjectName)
    {
        // A null name makes this a no-op; otherwise the named root object of that type is looked
        // up and cleared.
        if (diagnosisObjectName != null)
        {
            var diagnosisObject = diagnosisAccess.GetRootObject(diagnosisObjectType, diagnosisObjectName);

            diagnosisObject.Clear();
        }
    }


    /// <summary>
    /// A null allowedPropertyIds keeps every property, while an empty array keeps none. With
    /// allowed ids {1, 3}, properties 1, 2 and 3 give two entries. A null object gives an empty
    /// array.
    /// </summary>
    public static GeneralDiagnosisPropertyData[] GetDiagnosisProperties(IDiagnosisObject diagnosisObject, int[] allowedPropertyIds)
    {
        if (diagnosisObject != null)
        {
            // The type name is taken from the value's runtime type, so a null value passes a null
            // type.
            return diagnosisObject.GetProperties().Where(b => allowedPropertyIds == null || allowedPropertyIds.Contains(b.PropertyId)).Select(a => new GeneralDiagnosisPropertyData
            {
                PropertyId = a.PropertyId,
                ModifiedOn = a.ModifiedOn,
                Value = DiagnosisPropertySerializer.GetValueAsInvariantString(a.Value),
                FulllValueTypeName = DiagnosisPropertySerializer.GetFullValueTypeName(a.Value?.GetType())
            }).ToArray();
        }

        return new GeneralDiagnosisPropertyData[0];
    }

    /// <summary>
    /// Builds one entry per requested service name that names a diagnosis object type, in request
    /// order, with its root properties and its children.
    /// </summary>
    public static ServiceDiagnosisData[] GetServiceDiagnosisDatas(IDiagnosisAccess diagnosisAccess, string[] requestedServices, bool statusPropertiesOnly)
    {
        if (diagnosisAccess == null) return new ServiceDiagnosisData[0];

        if (requestedServices == null)
        {
            // A null request list stands for every DiagnosisObjectType member, by its enum name.
            requestedServices = Enum.GetValues(typeof(DiagnosisObjectType)).Cast<DiagnosisObjectType>().Select(a => a.ToString()).ToArray();
        }

        var result = new List<ServiceDiagnosisData>();

        foreach (var serviceRaw in requestedServices)
        {
            DiagnosisObjectType serviceObjectType;
            // A name that does not parse to a diagnosis object type is skipped, so no entry is
            // built for it.
            if (!Enum.TryParse(serviceRaw, out serviceObjectType)) continue;

            // The entry is added to the result before its properties are filled, and those later
            // assignments still show because the list holds the same object.
            var serviceDiagnosis = new ServiceDiagnosisData
            {
                Name = serviceRaw,
                ConfiguredFeatures = (int)diagnosisAccess.GetConfiguredFeatures(),
            };

            result.Add(serviceDiagnosis);

            int[] allowedPropertyIds = null;
            // The status filter is worked out from the service's type, and the same id list is
            // reused for that service's children.
            if (statusPropertiesOnly)
            {
                allowedPropertyIds = GetStatusPropertyIds(serviceObjectType);
            }

            var rootDiagnosisObject = diagnosisAccess.GetRootObject(serviceObjectType, null);

            serviceDiagnosis.Properties = GetDiagnosisProperties(rootDiagnosisObject, allowedPropertyIds);

            var children = GetDiagnosisChildrenOrNull(rootDiagnosisObject);
            if (children != null)
            {
                var serviceChildren = new List<ServiceDiagnosisData>();
                foreach (var child in children)
                {
                    // Children get only a name and properties; ConfiguredFeatures and
                    // grandchildren are not copied.
                    var childDiagnosis = new ServiceDiagnosisData
                    {
                        Name = child.Id.ObjectName,
                        Properties = GetDiagnosisProperties(child, allowedPropertyIds)
                    };

                    serviceChildren.Add(childDiagnosis);
                }

                // Children stays unset when the root reports children but yields none.
                if (serviceChildren.Count > 0)
                {
                    serviceDiagnosis.Children = serviceChildren.ToArray();
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Checks HasChildren first, so GetChildren is called only when the object reports children.
    /// </summary>
    private static IEnumerable<IDiagnosisObject> GetDiagnosisChildrenOrNull(IDiagnosisObject diagnosisObject)
    {
        if (!diagnosisObject.HasChildren) return null;

        return diagnosisObject.GetChildren();
    }

    private static int[] GetStatusPropertyIds(DiagnosisObjectType objectType)
    {
        // Keeps members of the type's property-id enum whose names end in Errors or Configured,
        // ignoring case; a member named, say, LinkErrors passes and Uptime does not. The cast to
        // int unboxes each member, so that enum must have int as its underlying type.
        return Enum.GetValues(DiagnosisUtilities.GetPropertyIdsType(objectType)).Cast<object>().Where(a => a.ToString().EndsWith("Errors", StringComparison.InvariantCultureIgnoreCase) || a.ToString().EndsWith("Configured", StringComparison.InvariantCultureIgnoreCase)).Select(b => (int)b).ToArray();
    }
}
}
