namespace BrideVik.Web.Interfaces
{   
    /// <summary>
    /// This specifies the languages used in the web portal and forms (e.g. support ID form). 
    /// Do not confuse with IsoLanguage (and SupportedLanguage) that refer to HMI programs UI 
    /// language.
    /// </summary>
    public enum WebLanguage
    {
        /// <summary>
        /// Stored numerically; add languages at the end, German stays the zero default.
        /// </summary>
        German = 0,
        English = 1
    }
}
