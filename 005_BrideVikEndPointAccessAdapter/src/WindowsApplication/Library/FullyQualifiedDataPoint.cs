/*
 * Pairs a data point name with the user-or-language key it was requested for; both values are
 * fixed at construction.
 */
namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
    public class FullyQualifiedDataPoint
    {
        public string LanguageOrUser { get; }

        public string Name { get; }

        internal FullyQualifiedDataPoint(string languageOrUser, string name)
        {
            LanguageOrUser = languageOrUser;
            Name = name;
        }
    }
}
