/*
 * All texts for one language, identified by a language id and carrying a language name.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LanguageTextData
  {
    [DataMember]
    public string LanguageId { get; set; }
    [DataMember]
    public string LanguageName { get; set; }
    [DataMember]
    public TextDescription[] Texts { get; set; }
  }
}
