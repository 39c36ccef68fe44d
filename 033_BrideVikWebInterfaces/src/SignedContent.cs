/*
 * Pairs a content string with a signature string, both set once in the constructor and read-only
 * afterwards.
 */
namespace BrideVik.Web.Interfaces
{
    public class SignedContent
    {
        public string Content { get; }
        public string Signature { get; }

        public SignedContent(string content, string signature)
        {
            Content = content;
            Signature = signature;
        }
    }
}
