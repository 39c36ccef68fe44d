/*
 * Defines two internal attribute classes: an empty marker in Microsoft.CodeAnalysis and a
 * module-level attribute carrying an integer version.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    };
}
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        #pragma warning disable IDE1006 // Naming Styles
        readonly public int Version;
        #pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// The constructor argument is stored unchanged in Version.
        /// </summary>
        public RefSafetyRulesAttribute(int a)
        {
            Version = a;
        }
    }
}
