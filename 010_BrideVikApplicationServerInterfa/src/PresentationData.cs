/*
 * The complete presentation payload for an application: version strings and install time, access
 * control, global scripts, views, texts for each language, images, fonts, color, status text and
 * image types, default appearances, screen groups, view frames, display settings for messages,
 * users and recipe types, camera setup, app data points and display actions.
 */
using System;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;


namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class PresentationData
  {
    /// <summary>
    /// AppManagerInterfaceVersion also appears on RegisterUserSessionResult and is separate from
    /// the Version string below.
    /// </summary>
    [DataMember]
    public string AppManagerInterfaceVersion { get; set; }
    [DataMember]
    public string Version { get; set; }
    /// <summary>
    /// InstalledOn is a non-nullable DateTime, so if it is missing from the message it deserializes
    /// as DateTime.MinValue.
    /// </summary>
    [DataMember]
    public DateTime InstalledOn { get; set; }
    /// <summary>
    /// UserRole is marked obsolete; RegisterUserSessionResult carries a UserRole that is not
    /// obsolete.
    /// </summary>
    [DataMember]
    [Obsolete("09.05.2023: The whole PresentationData is always returned - not role-specific. The active role is now returned in the RegisterUserSessionRequest. Leave this for a while if new runtimes are connected to older App Managers.")]
    public string UserRole { get; set; }
    [DataMember]
    public AccessControlData AccessControlData { get; set; }
    [DataMember]
    public GlobalScriptsData GlobalScripts { get; set; }
    /// <summary>
    /// The array members are null rather than empty when the message omits them, so check for null
    /// before iterating.
    /// </summary>
    [DataMember]
    public ViewDescription[] Views { get; set; }
    [DataMember]
    public LanguageTextData[] LanguageTexts { get; set; }
    [DataMember]
    public ImageDescription[] Images { get; set; }
    [DataMember]
    public FontDescription[] Fonts { get; set; }
    [DataMember]
    public ColorTypeDescription[] ColorTypes { get; set; }
    [DataMember]
    public StatusTextTypeDescription[] StatusTextTypes { get; set; }
    [DataMember]
    public ImageTypeDescription[] ImageTypes { get; set; }
    [DataMember]
    public ItemAppearanceDescription[] DefaultItemAppearances { get; set; }
    [DataMember]
    public ScreenGroupDescription[] ScreenGroups { get; set; }
    [DataMember]
    public ViewFrameDescription[] ViewFrames { get; set; }
    [DataMember]
    public MessagesDisplayConfigurationData MessagesDisplayConfiguration { get; set; }
    [DataMember]
    public UserDisplayConfigurationData UserDisplayConfiguration { get; set; }
    [DataMember]
    public RecipeTypesDisplayConfigurationData RecipeTypesDisplayConfiguration { get; set; }
    [DataMember]
    public CameraConfigurationData CameraConfiguration { get; set; }
    [DataMember]
    public AppDataPointDescription[] AppDataPoints { get; set; }
    [DataMember]
    public DisplayActionsData DisplayActions { get; set; }

  }
}
