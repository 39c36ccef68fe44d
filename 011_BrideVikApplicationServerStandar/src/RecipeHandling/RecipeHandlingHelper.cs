/*
 * Reports a recipe management error to diagnosis by setting the last error text on the recipe
 * management root object and registering it as an active error, and does nothing when no diagnosis
 * access is given.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    internal static class RecipeHandlingHelper
    {
        public static void SetError(IDiagnosisAccess diagnosisAccess, [NotNull] string errorText)
        {
            if (diagnosisAccess == null)
                return;

            const RecipeManagementPropertyIdType recipeManagementErrorPropertyType = RecipeManagementPropertyIdType.GeneralLastErrorText;

            var rootObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.RecipeManagement, null);
            // The timestamp is taken before the lock, so it marks the call rather than the moment
            // the lock was gained.
            var eventOn = DateTime.Now;

            // Locking the root object keeps the property update and the active error registration
            // together for callers that lock the same object.
            lock (rootObject)
            {
                rootObject.SetPropertyValue((int)recipeManagementErrorPropertyType, eventOn, errorText);
                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.RecipeManagement, null, (int)recipeManagementErrorPropertyType, errorText);
            }
        }
    }
}
