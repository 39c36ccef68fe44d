/*
 * String key-value settings contract; reads take a sensitivity flag and a fallback defaulting to
 * null, and writes take the flag.
 */
namespace BrideVik.ApplicationServer.Standard.SimpleSettings {

  public interface ISimpleSettingsAccess {
    string GetValueOrDefault( string key, bool isSensitive = false, string defaultValue = null );
    void SetValue( string key, string newValue, bool isSensitive = false );
  } // interface
}
