/*
 * Presents an installed adapter description in the UI, or stands for a "not selected" entry when
 * built from a placeholder text. Exactly one of AdapterDescription and the placeholder text is
 * set, depending on which constructor ran. The properties check AdapterDescription to decide which
 * case applies.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Represents the endpoint-adapter description in the UI.
    /// </summary>
    public class ViewAdapterDescription
    {
        /// <summary>
        /// Set only by the placeholder constructor. DisplayName reads it when AdapterDescription is
        /// null.
        /// </summary>
        private readonly IMultiLanguageText m_NotSelectedText;
        public ViewAdapterDescription(InstalledAdapterDescription description)
        {
            if(description == null)
            {
                throw new ArgumentNullException("description");
            }
            AdapterDescription = description;
        }

        public ViewAdapterDescription(IMultiLanguageText notSelectedText)
        {
            if(notSelectedText == null)
            {
                throw new ArgumentNullException("notSelectedText");
            }
            m_NotSelectedText = notSelectedText;
        }

        /// <summary>
        /// Gets the <see cref="InstalledAdapterDescription"/>.
        /// </summary>
        public InstalledAdapterDescription AdapterDescription { get; private set; }

        /// <summary>
        /// Gets the display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (AdapterDescription != null)
                {
                    // For a real entry, the name comes from the package data's Name through
                    // GetDisplayText.
                    return GetDisplayText(AdapterDescription);
                }
                else
                {
                    return m_NotSelectedText.Text;
                }
            }
        }
        
        /// <summary>
        /// Gets the publisher.
        /// </summary>
        public string Publisher
        {
            get
            {
                if (AdapterDescription == null)
                {
                    // A placeholder entry has no publisher or description, so both properties
                    // return null for it.
                    return null;
                }
                return AdapterDescription.AdapterDescription.Publisher;
            }
        }
        
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get
            {
                if (AdapterDescription == null)
                {
                    return null;
                }
                // The description text is chosen by GetDescription on the package data, using the
                // UI's current language id.
                return AdapterDescription.AdapterDescription.GetDescription(TextService.UiInstance.CurrentLanguage.Id);
            }
        }

        /// <summary>
        /// Gets the display text for the description.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static string GetDisplayText(InstalledAdapterDescription description)
        {
            // Both overloads pass null through, so a missing description or missing package data
            // yields null instead of an exception.
            if (description == null)
            {
                return null;
            }
            return GetDisplayText(description.AdapterDescription);
        }

        /// <summary>
        /// Gets the display text for the description.
        /// </summary>
        public static string GetDisplayText(EndPointAdapterPackageDescriptionData description)
        {
            if(description == null)
            {
                return null;
            }
            return description.Name;
        }
    }
}
