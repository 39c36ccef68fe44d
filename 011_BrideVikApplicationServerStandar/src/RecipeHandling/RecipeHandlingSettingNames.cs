/*
 * Defines two string constants used as setting names, for the last configuration GUID and for
 * storage type.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling {

  public static class RecipeHandlingSettingNames {
    public const string LastConfigurationGuid = "LastConfigurationGuid";
    public const string StorageType = "StorageType";
  } // class
}
