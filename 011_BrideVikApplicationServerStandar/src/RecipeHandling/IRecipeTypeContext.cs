/*
 * Internal contract exposing one recipe type's name, version, base path and feature flags,
 * together with its online access, dataset upgrader, diagnosis, settings and info services, plus a
 * parameter validation check.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling {
  internal interface IRecipeTypeContext {
    string BasePath { get; }
    bool EnableDatasetVersioning { get; }
    bool EnableDatasetFolderManagement { get; }
    bool EnableDatasetDescription { get; }
    bool SaveAdjustedDataset { get; }

    string RecipeType { get; }

    string RecipeTypeVersion { get; }

    IRecipeOnlinePointAccess OnlineAccess { get; }
    IRecipeDatasetUpgrader DatasetUpgrader { get; }
    IDiagnosisAccess DiagnosisAccess { get; }
    RecipeTypeSettingsAccess Settings { get; }
    RecipeInfoProvider RecipeInfoProvider { get; }

    /// <summary>
    /// Item1 of the returned pair carries the validity result and Item2 the string returned
    /// alongside it.
    /// </summary>
    Tuple<bool, string> AreParametersValid( RecipeDatasetParametersData parametersData );
  } // interface
}
