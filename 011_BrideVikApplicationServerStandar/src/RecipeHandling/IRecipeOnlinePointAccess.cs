/*
 * Declares operations for moving recipe dataset parameter values down and up, notifications after
 * a dataset is loaded or unloaded, an activation flag with a permission check, and an event
 * requesting an unload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling {

  public interface IRecipeOnlinePointAccess {
    event EventHandler UnloadRequest;

    bool DownloadParameterValues( RecipeDatasetParametersData parametersData );
    RecipeDatasetParametersData GetUploadedParameterValues( Dictionary<string, int> activeDatasetStepsCountValues );

    /// <summary>
    /// The version is nullable, so a dataset can be reported without any version number.
    /// </summary>
    void AfterLoaded( string folder, string datasetName, string datasetDescription, int? version, bool isAdjusted, RecipeDatasetData data );
    void AfterUnloaded();

    void SetIsActivating( bool isActivating );
    bool IsDatasetActivationAllowed();
  } // interface
}
