using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.PresentationDataServices
{
    /// <summary>
    /// Data access functions for texts and item appearances.
    /// </summary>
    public sealed class PresentationDataAccess
    {
        private readonly PresentationData m_PresentationData;

        // Text data
        public string LanguageId { get; private set; }
        private Dictionary<string, string> m_CustomizedSystemTexts;
        private Dictionary<string, TextDescription> m_UserTexts;
        private LanguageTextData m_TextData;

        // Item appearance data.
        private readonly TemplateAppearanceAccess m_TemplateAppearanceAccess;

        // Image data.
        private readonly Dictionary<string, byte[]> m_ImagesRawData;

        // The UI language selected in the tool (desktop), not necessarily the end user's language.
        private readonly string m_SystemLanguageId;

        /// <summary>
        /// Constructor
        /// </summary>
        public PresentationDataAccess(PresentationData presentationData, string userLanguageId, string systemLanguageId)
        {
            if (presentationData == null) throw new ArgumentNullException(nameof(presentationData));

            m_PresentationData = presentationData;
            // Kept so later language refreshes can fall back to the same default language.
            m_SystemLanguageId = systemLanguageId;

            InitalizeTextData(userLanguageId, systemLanguageId);

            m_TemplateAppearanceAccess = new TemplateAppearanceAccess(
                m_PresentationData.DefaultItemAppearances);

            // Filled lazily by GetImageRawData.
            m_ImagesRawData = new Dictionary<string, byte[]>();
        }

        public Dictionary<string, TextDescription> UserTexts
        {
            get { return m_UserTexts; }
        }

        public Dictionary<string, string> CustomizedSystemTexts
        {
            get { return m_CustomizedSystemTexts; }
        }

        /// <summary>
        /// Retrieve status text entries from presentation data.
        /// </summary>
        public List<StatusTextEntry> GetStatusTextEntries(string statusTextType, bool addUnselected, string notSetText)
        {
            var result = new List<StatusTextEntry>();

            // The unselected entry, when requested, is always first in the list.
            if (addUnselected)
            {
                result.Add(new StatusTextEntry(notSetText));
            }

            var statusTextTypeData = GetStatusTextType(statusTextType);
            if (statusTextTypeData != null && AnyAllowNull(statusTextTypeData.StatusTexts))
            {
                foreach (var statusTextData in statusTextTypeData.StatusTexts)
                {
                    var entry = new StatusTextEntry(
                        statusTextData.Value,
                        GetText(statusTextData.DisplayNameId));
                    result.Add(entry);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve a status text type by its name.
        /// </summary>
        public StatusTextTypeDescription GetStatusTextType(string statusTextType)
        {
            return m_PresentationData.StatusTextTypes.FirstOrDefault(a => a.TypeName == statusTextType);
        }

        /// <summary>
        /// Used by a given element and appearance type.
        /// </summary>
        public CustomItemAppearance GetItemAppearanceOrNull(
            string appearanceElementName,
            ItemAppearanceType itemAppearanceType,
            IEnumerable<ItemAppearanceDescription> elementAppearances)
        {
            ItemAppearanceDescription elementAppearance = null;
            if (elementAppearances != null)
            {
                // Only the first override of the requested type is used.
                elementAppearance = elementAppearances.FirstOrDefault(a => a.ItemAppearanceType == itemAppearanceType);
            }

            var defaultAppearance = m_TemplateAppearanceAccess.GetItemAppearanceDescriptionOrNull(
                appearanceElementName,
                itemAppearanceType);
            // Without a template default there is nothing to merge the element override onto, so
            // the override alone is ignored.
            if (defaultAppearance == null)
            {
                return null;
            }
            return new CustomItemAppearance(defaultAppearance, elementAppearance);
        }

        /// <summary>
        /// Used for item appearance preview in designer.
        /// </summary>
        public IEnumerable<ItemAppearanceDescription> GetItemTemplateAppearanceDescriptions(string elementName)
        {
            return m_TemplateAppearanceAccess.GetItemAppearanceDescriptions(elementName);
        }

        /// <summary>
        /// Fetches a color type description by type name.
        /// </summary>
        public ColorTypeDescription GetColorType(string colorType)
        {
            return m_PresentationData.ColorTypes.FirstOrDefault(a => a.TypeName == colorType);
        }

        /// <summary>
        /// Fetches an image type description by type name.
        /// </summary>
        public ImageTypeDescription GetImageType(string imageType)
        {
            return m_PresentationData.ImageTypes.FirstOrDefault(a => a.TypeName == imageType);
        }

        /// <summary>
        /// Fetches a root view from presentation data.
        /// </summary>
        public ViewDescription GetRootView(string screenGroupType)
        {
            if (m_PresentationData == null) throw new NotSupportedException("Not yet initialized");

            // Valid sections and views are ensured somewhere else.
            if (m_PresentationData.Views == null || m_PresentationData.Views.Length == 0) return null;

            var screenGroup = m_PresentationData.ScreenGroups?.FirstOrDefault(a => a.ScreenGroupType == screenGroupType);

            // No matching screen group or no root view id both fall back to the first view.
            if (string.IsNullOrEmpty(screenGroup?.RootViewId))
            {
                return m_PresentationData.Views.FirstOrDefault();
            }

            var rootScreen = GetView(screenGroup.RootViewId);

            // A root view id that names no view also falls back to the first view.
            return rootScreen ?? m_PresentationData.Views.FirstOrDefault();
        }

        /// <summary>
        /// Fetches a login screen from presentation data, if one has been configured.
        /// </summary>
        public ViewDescription GetLoginViewOrNull()
        {
            string loginViewId = m_PresentationData.UserDisplayConfiguration?.LoginViewId;
            if (string.IsNullOrEmpty(loginViewId)) return null;
            return GetView(loginViewId);
        }

        /// <summary>
        /// Fetches view description by id from presentation data.
        /// </summary>
        public ViewDescription GetView(string viewId)
        {
            if (m_PresentationData == null) throw new NotSupportedException("Not yet initialized");

            // Valid sections and views are ensured somewhere else.
            if (m_PresentationData.Views == null || m_PresentationData.Views.Length == 0) return null;
            if (string.IsNullOrEmpty(viewId)) return null;
            // View ids compare case-insensitively; a view with a null ViewId makes the lookup
            // throw.
            viewId = viewId.ToLowerInvariant();
            return m_PresentationData.Views.FirstOrDefault(a => a.ViewId.ToLowerInvariant() == viewId);
        }

        /// <summary>
        /// Fetches view frame description by id from presentation data.
        /// </summary>
        public ViewFrameDescription GetViewFrame(string viewFrameId)
        {
            if (m_PresentationData == null) throw new NotSupportedException("Not yet initialized");

            if (m_PresentationData.ViewFrames == null || m_PresentationData.ViewFrames.Length == 0) return null;

            if (string.IsNullOrEmpty(viewFrameId)) return null;

            // Frame ids compare case-insensitively; a frame with a null Id makes the lookup throw.
            return m_PresentationData.ViewFrames.FirstOrDefault(a => a.Id.ToLowerInvariant() == viewFrameId.ToLowerInvariant());
        }

        /// <summary>
        /// Returns the text for the given language.
        /// </summary>
        public string GetText(string textId, bool allowEmpty = false)
        {
            if (m_PresentationData == null) throw new NotSupportedException("Not yet initialized");

            // Placeholders are returned instead of null so callers can show them directly; only
            // allowEmpty yields null or an empty string.
            if (string.IsNullOrEmpty(textId))
            {
                return "<No text specified>";
            }

            TextDescription description = null;
            m_UserTexts.TryGetValue(textId, out description);

            if (description == null)
            {
                return allowEmpty ? null : "<Missing text>";
            }

            // An entry with an empty text counts as missing unless allowEmpty is set.
            if (string.IsNullOrEmpty(description.DisplayText) && !allowEmpty)
            {
                return "<Missing text>";
            }

            return description.DisplayText;
        }

        /// <summary>
        /// Returns the image for the given id.
        /// </summary>
        public ImageDescription GetImage(string imageId)
        {
            var images = m_PresentationData.Images;
            if (images == null) return null;
            return images.FirstOrDefault(a => a.ImageId == imageId);
        }

        /// <summary>
        /// Returns the font by the given name.
        /// </summary>
        public FontDescription GetFont(string fontName)
        {
            var fonts = m_PresentationData?.Fonts;
            if (fonts == null) return null;
            return fonts.FirstOrDefault(a => a.FontName == fontName);
        }

        /// <summary>
        /// Gets the fonts from the presentation data.
        /// </summary>
        public IEnumerable<FontDescription> GetFonts()
        {
            return m_PresentationData?.Fonts ?? Array.Empty<FontDescription>();
        }

        /// <summary>
        /// Gets the app data points from the presentation data.
        /// </summary>
        public IEnumerable<AppDataPointDescription> GetAppDataPoints()
        {
            return m_PresentationData.AppDataPoints ?? Array.Empty<AppDataPointDescription>();
        }

        /// <summary>
        /// Gets the global script functions from the presentation data.
        /// </summary>
        public IEnumerable<GlobalScriptFunctionData> GetGlobalScriptFunctions()
        {
            return m_PresentationData.GlobalScripts?.ScriptFunctions ?? Array.Empty<GlobalScriptFunctionData>();
        }

        public DisplayActionsData GetDisplayActions()
        {
            var result = m_PresentationData?.DisplayActions;
            if (result == null)
            {
                result = new DisplayActionsData();
            }

            // Triggers are never null in the result, so callers can enumerate without checks; this
            // also writes the empty array into the stored data.
            if (result.Triggers == null)
            {
                result.Triggers = new TriggerData[0];
            }

            return result;
        }

        public MessagesDisplayConfigurationData GetMessagesDisplayConfiguration()
        {
            return m_PresentationData.MessagesDisplayConfiguration;
        }

        public UserDisplayConfigurationData GetUserDisplayConfiguration()
        {
            // A fresh empty instance is returned when none is configured, so callers never get
            // null; note the messages configuration above may still be null.
            return m_PresentationData.UserDisplayConfiguration ?? new UserDisplayConfigurationData();
        }

        public RecipeTypesDisplayConfigurationData GetRecipeTypesDisplayConfiguration()
        {
            var result = m_PresentationData.RecipeTypesDisplayConfiguration;
            if (result == null)
            {
                result = new RecipeTypesDisplayConfigurationData();
                result.RecipeTypes = new RecipeTypeDisplayDescription[0];
            }
            return result;
        }

        public CameraConfigurationData GetCameraConfiguration()
        {
            var result = m_PresentationData.CameraConfiguration;
            if (result == null)
            {
                result = new CameraConfigurationData();
                result.CameraSources = Array.Empty<CameraSourceDescription>();
            }
            return result;
        }

        /// <summary>
        /// Gets the list of user role names currently configured.
        /// </summary>
        /// <returns>A list of all user role names currently configured.</returns>
        public IEnumerable<string> GetUserRoleNames()
        {
            return m_PresentationData.AccessControlData?.Roles?.Select(a => a.Name) ?? Enumerable.Empty<string>();
        }

        public List<LanguageInfo> GetSupportedLanguages()
        {
            var languageInfos = new List<LanguageInfo>();
            if (m_PresentationData.LanguageTexts != null)
            {
                foreach (var text in m_PresentationData.LanguageTexts)
                {
                    languageInfos.Add(new LanguageInfo {LanguageId = text.LanguageId, LanguageName = text.LanguageName});
                }
            }

            return languageInfos;
        }

        /// <summary>
        /// Rebuilds all text dictionaries; references taken earlier from UserTexts or
        /// CustomizedSystemTexts keep the old language.
        /// </summary>
        public void RefreshCurrentLanguageId(string newLanguageId)
        {
            InitalizeTextData(newLanguageId, m_SystemLanguageId);
        }

        public IEnumerable<UserRoleDisplayDescription> GetUserDisplayRoles()
        {
            return m_PresentationData.UserDisplayConfiguration?.UserRoles ?? new UserRoleDisplayDescription[0];
        }

        /// <summary>
        /// Gets a default language id from the supported language infos passed in language infos.
        /// </summary>
        /// <param name="languageInfos">An app supported language infos.</param>
        /// <param name="appLanguageId">The language is of the language desired to be default.</param>
        public static string GetDefaultLanguageId(IEnumerable<LanguageInfo> languageInfos, string appLanguageId = null)
        {
            // Fallback order: requested id (case-insensitive), then "en", then the first entry. An
            // empty sequence makes First throw, so at least one language is required.
            var defaultLanguage = languageInfos.FirstOrDefault(a => string.Equals(a.LanguageId, appLanguageId, StringComparison.OrdinalIgnoreCase));

            // Use first matching supported language or if missing, English or if missing, first supported language.
            if (defaultLanguage == null)
            {
                defaultLanguage = languageInfos.FirstOrDefault(
                    a => string.Equals(a.LanguageId, "en", StringComparison.OrdinalIgnoreCase));
            }

            if (defaultLanguage == null)
            {
                defaultLanguage = languageInfos.First();
            }

            return defaultLanguage.LanguageId;
        }

        public IEnumerable<LanguageInfo> ToLanguageInfos()
        {
            return m_PresentationData?.LanguageTexts?.Select(
                       a => new LanguageInfo
                       {
                           LanguageId = a.LanguageId,
                           LanguageName = a.LanguageName
                       })?.ToArray() ?? new LanguageInfo[0];
        }

        /// <summary>
        /// Fetches a raw data of an image. If no image is found, null is returned.
        /// </summary>
        /// <param name="imageId">The ID of the image to fetch a raw data of.</param>
        /// <returns>The data of the given image, or null.</returns>
        public byte[] GetImageRawData(string imageId)
        {
            if (string.IsNullOrEmpty(imageId)) return null;

            // Results are cached per id, including null for missing or undecodable images, so a
            // failed decode is not retried and later changes to image data are not seen.
            if (!m_ImagesRawData.TryGetValue(imageId, out byte[] rawData))
            {
                rawData = null;
                var image = GetImage(imageId);
                if (image != null && !string.IsNullOrEmpty(image.ImageData))
                {
                    try
                    {
                        // Invalid base64 lands in the catch and is cached as null rather than
                        // propagating.
                        rawData = Convert.FromBase64String(image.ImageData);
                    }
                    catch (Exception)
                    {
                        rawData = null;
                    }
                }

                m_ImagesRawData.Add(imageId, rawData);
            }

            return rawData;
        }

        /// <summary>
        /// Prepare text languages.
        /// </summary>
        private void InitalizeTextData(string userLanguageId, string defaultLanguageId)
        {
            // The lookup runs before the empty check, so LanguageTexts must be non-null here or
            // this throws; an empty or unknown user language then falls back through
            // GetDefaultLanguageId.
            bool userLanguageExists = m_PresentationData.LanguageTexts.FirstOrDefault(
                    a => string.Equals(a.LanguageId, userLanguageId,  StringComparison.OrdinalIgnoreCase)) != null;

            if (string.IsNullOrEmpty(userLanguageId) || !userLanguageExists)
            {
                LanguageId = GetDefaultLanguageId(ToLanguageInfos(), defaultLanguageId);
            }
            else
            {
                LanguageId = userLanguageId;
            }

            // Matches case-insensitively, like the lookup above, so a user language differing only
            // in case from its stored id still finds its texts.
            m_TextData = m_PresentationData.LanguageTexts.First(
                a => string.Equals(a.LanguageId, LanguageId, StringComparison.OrdinalIgnoreCase));

            // ToDictionary throws on duplicate TextIds, so each text id must be unique within one
            // language.
            m_UserTexts = m_TextData.Texts?.ToDictionary(a => a.TextId, b => b) ??
                          new Dictionary<string, TextDescription>();

            m_CustomizedSystemTexts = new Dictionary<string, string>();

            if (m_TextData.Texts == null) return;

            foreach (var text in m_TextData.Texts)
            {
                // Prefix match is case-sensitive; the prefix is stripped, so "SystemText.Ok" is
                // stored under "Ok". Duplicate stripped keys make Add throw.
                if (text.TextId.StartsWith("SystemText."))
                {
                    m_CustomizedSystemTexts.Add(
                        text.TextId.Substring("SystemText.".Length),
                        text.DisplayText);
                }
            }
        }

        private static bool AnyAllowNull<T>(T[] array)
        {
            return array != null && array.Length != 0;
        }
    }
}
