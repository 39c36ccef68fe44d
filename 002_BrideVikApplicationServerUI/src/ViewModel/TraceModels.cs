using System.Collections.Generic;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
  /// <summary>
  /// used to show the push notification level entries.
  /// </summary>
  public class PushNotificationLevelTypeEntry
  {
    /// <summary>
    /// the notification level
    /// </summary>
    public NotificationLevelType Value { get; private set; }

    /// <summary>
    /// the display text
    /// </summary>
    public IMultiLanguageText DisplayName { get; private set; }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="value">the value</param>
    public PushNotificationLevelTypeEntry(NotificationLevelType value)
    {
      Value = value;
      // The text key comes from the enum member name, for example Standard gives
      // "NotificationLevelType.Instant". The text is fixed at construction, so following a
      // language change needs new entries.
      DisplayName = TextService.UiInstance.GetText("NotificationLevelType." + value.ToString());
    }

    /// <summary>
    /// the list of entries
    /// </summary>
    public static List<PushNotificationLevelTypeEntry> GetAllEntries()
    {
      // Only No and Standard are offered; lookups by value depend on every level in use being
      // listed here.
      return new List<PushNotificationLevelTypeEntry>()
      {
        new PushNotificationLevelTypeEntry(NotificationLevelType.Off),
        new PushNotificationLevelTypeEntry(NotificationLevelType.Instant)
      };
    }
  }

  public class GatewayOperationModeEntry
  {
    /// <summary>
    /// the gateway operation mode
    /// </summary>
    public GatewayOperationMode Value { get; private set; }

    /// <summary>
    /// the display text
    /// </summary>
    public IMultiLanguageText DisplayName { get; private set; }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="value">the type</param>
    /// <param name="displayName">the display text</param>
    public GatewayOperationModeEntry(GatewayOperationMode value, IMultiLanguageText displayName)
    {
      Value = value;
      DisplayName = displayName;
    }

    /// <summary>
    /// all entries
    /// </summary>
    public static IEnumerable<GatewayOperationModeEntry> AllEntries
    {
            get
            {
                // Built anew on each read, so the texts use the current language. The keys are
                // written out rather than derived: Offline uses "OperationMode.OfflineServer".
                return new List<GatewayOperationModeEntry>
                {
                    new GatewayOperationModeEntry(GatewayOperationMode.LanOnly, TextService.UiInstance.GetText("OperationMode.LocalNetwork")),
                    new GatewayOperationModeEntry(GatewayOperationMode.DirectUpnp, TextService.UiInstance.GetText("OperationMode.InternetDirect")),
                    new GatewayOperationModeEntry(GatewayOperationMode.Relay, TextService.UiInstance.GetText("OperationMode.InternetRelay")),
                    new GatewayOperationModeEntry(GatewayOperationMode.OfflineServer, TextService.UiInstance.GetText("OperationMode.OfflineServer"))
                };
            }
    }
  }
}
