/*
 * Serializable notification for an application: a message id, its localized text, a level and a
 * confirmation type, plus string identifiers for the application runtime, application name, view
 * and item it is aimed at.
 */
using System.Runtime.Serialization;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Interfaces
{
  public class AppNotification
  {
    [DataMember]
    public long MessageId { get; set; }
    [DataMember]
    public LanguageSpecificMessage LanguageSpecificMessage { get; set; }
    [DataMember]
    public NotificationLevelType Level { get; set; }
    [DataMember]
    public NotificationConfirmationType ConfirmationType { get; set; }
    [DataMember]
    public string TargetApplicationRuntimeGuid { get; set; }
    [DataMember]
    public string TargetApplicationName { get; set; }
    [DataMember]
    public string TargetViewId { get; set; }
    [DataMember]
    public string TargetItemId { get; set; }

  }
}
