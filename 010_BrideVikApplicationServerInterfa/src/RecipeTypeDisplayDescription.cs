/*
 * Display data of a recipe type: its id with arrays of parameter and storage type display
 * descriptions.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class RecipeTypeDisplayDescription
  {
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public RecipeTypeParameterDisplayDescription[] Parameters { get; set; }
    [DataMember]
    public RecipeTypeStorageTypeDisplayDescription[] StorageTypes { get; set; }
  }
}
