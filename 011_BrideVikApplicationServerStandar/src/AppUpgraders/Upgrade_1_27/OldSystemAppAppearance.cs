/*
 * Holds a fixed table of legacy built-in appearances keyed by OldItemAppearanceType, filled once
 * by the static constructor with eleven entries. The instance indexer and the static GetAppearance
 * read the same dictionary, so instances carry no state of their own. Looking up a type that has
 * no entry throws KeyNotFoundException. Each returned appearance is the single shared object
 * stored in the table.
 */
using System.Collections.Generic;
using BrideVik.App;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders.Upgrade_1_27
{
    public class OldSystemAppAppearance
    {
        /// <summary>
        /// Written only by the static constructor and only read afterwards, so concurrent lookups
        /// do not change the dictionary.
        /// </summary>
        private static readonly Dictionary<OldItemAppearanceType, OldConstantItemAppearance> m_Appearances = new Dictionary<OldItemAppearanceType, OldConstantItemAppearance>();

        /// <summary>
        /// Gives the same result as GetAppearance and goes through the same static table.
        /// </summary>
        public OldConstantItemAppearance this[OldItemAppearanceType appearanceType]
        {
            get
            {
                return m_Appearances[appearanceType];
            }
        }

        public static OldConstantItemAppearance GetAppearance(OldItemAppearanceType type)
        {
            return m_Appearances[type];
        }

        /// <summary>
        /// Runs once, before the first use of the type. A duplicate key would make Add throw, and
        /// the type could then not be initialized, so each appearance type may appear only once.
        /// </summary>
        static OldSystemAppAppearance()
        {
            // Text

            OldConstantItemAppearance text = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                           backgroundColor:      HtmlColorCreator.FromRgb(255, 255, 255),
                                                                           borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                           fontstyleType:        OldFontStyleType.Normal,
                                                                           fontSize:             14);

            // Text and HeaderText differ only in font style, Normal against Bold. No entry passes
            // genericColor1, so each GenericColor1 in this table wraps a null color.
            m_Appearances.Add(OldItemAppearanceType.Text, text);

            // HeaderText

            OldConstantItemAppearance headerText = new OldConstantItemAppearance(foregroundColor:       HtmlColorCreator.FromRgb(37, 46, 84),
                                                                                 backgroundColor:       HtmlColorCreator.FromRgb(255, 255, 255),
                                                                                 borderColor:           HtmlColorCreator.FromRgb(37, 46, 84),
                                                                                 fontstyleType:         OldFontStyleType.Bold,
                                                                                 fontSize:              14);

            // HeaderText and View hold identical values but are separate objects, so changing one
            // does not affect the other.
            m_Appearances.Add(OldItemAppearanceType.HeaderText, headerText);

            // View

            OldConstantItemAppearance view = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                           backgroundColor:      HtmlColorCreator.FromRgb(255, 255, 255),
                                                                           borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                           fontstyleType:        OldFontStyleType.Bold,
                                                                           fontSize:             14);

            // Most entries use 37, 46, 84 for text and border color and 255, 255, 255 as
            // background.
            m_Appearances.Add(OldItemAppearanceType.View, view);

            // Entry

            OldConstantItemAppearance entry = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                            backgroundColor:      HtmlColorCreator.FromRgb(211, 213, 221),
                                                                            borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                            fontstyleType:        OldFontStyleType.Normal,
                                                                            fontSize:             16);

            // Entry is the only entry with the 211, 213, 221 background and uses 16 point normal
            // text.
            m_Appearances.Add(OldItemAppearanceType.Entry, entry);

            // ViewTitle

            OldConstantItemAppearance viewTitle = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(255, 255, 255),
                                                                                backgroundColor:      HtmlColorCreator.FromRgb(167, 171, 187),
                                                                                borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                                fontstyleType:        OldFontStyleType.Bold,
                                                                                fontSize:             24);

            // ViewTitle has the largest font size, 24, and is the only entry with a 167, 171, 187
            // background.
            m_Appearances.Add(OldItemAppearanceType.ViewTitle, viewTitle);

            // ButtonDefault

            OldConstantItemAppearance buttonDefault = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(0, 0, 0),
                                                                                    backgroundColor:      HtmlColorCreator.FromRgb(255, 255, 255),
                                                                                    borderColor:          HtmlColorCreator.FromRgb(124, 129, 152),
                                                                                    fontstyleType:        OldFontStyleType.Bold,
                                                                                    fontSize:             16);

            // Both button entries use 0, 0, 0 text and a 124, 129, 152 border; the pressed state
            // also fills its background with that border color and uses normal instead of bold
            // text.
            m_Appearances.Add(OldItemAppearanceType.ButtonDefault, buttonDefault);

            // ButtonPressed

            OldConstantItemAppearance buttonPressed = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(0, 0, 0),
                                                                                    backgroundColor:      HtmlColorCreator.FromRgb(124, 129, 152),
                                                                                    borderColor:          HtmlColorCreator.FromRgb(124, 129, 152),
                                                                                    fontstyleType:        OldFontStyleType.Normal,
                                                                                    fontSize:             16);

            m_Appearances.Add(OldItemAppearanceType.ButtonPressed, buttonPressed);

            // ViewLink

            OldConstantItemAppearance viewLink = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                               backgroundColor:      HtmlColorCreator.FromArgb(0, 255, 255, 255),
                                                                               borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                               fontstyleType:        OldFontStyleType.Normal,
                                                                               fontSize:             14);

            // ViewLink, Panel and Border are the only entries whose background goes through
            // FromArgb, with 0 as the first argument ahead of the 255, 255, 255 used for white
            // elsewhere.
            m_Appearances.Add(OldItemAppearanceType.ViewLink, viewLink);

            // ViewLinkSelected

            OldConstantItemAppearance viewLinkSelected = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(255, 255, 255),
                                                                                       backgroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                                       borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                                       fontstyleType:        OldFontStyleType.Normal,
                                                                                       fontSize:             14);

            // ViewLinkSelected swaps ViewLink's foreground and background to 255, 255, 255 on 37,
            // 46, 84.
            m_Appearances.Add(OldItemAppearanceType.ViewLinkSelected, viewLinkSelected);

            // Panel

            OldConstantItemAppearance panel = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                            backgroundColor:      HtmlColorCreator.FromArgb(0, 255, 255, 255),
                                                                            borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                            fontstyleType:        OldFontStyleType.Bold,
                                                                            fontSize:             20);
                                                 

            // Panel and Border hold identical values, bold at 20 point, as separate objects.
            m_Appearances.Add(OldItemAppearanceType.Panel, panel);

            // Border

            OldConstantItemAppearance border = new OldConstantItemAppearance(foregroundColor:      HtmlColorCreator.FromRgb(37, 46, 84),
                                                                             backgroundColor:      HtmlColorCreator.FromArgb(0, 255, 255, 255),
                                                                             borderColor:          HtmlColorCreator.FromRgb(37, 46, 84),
                                                                             fontstyleType:        OldFontStyleType.Bold,
                                                                             fontSize:             20);

            m_Appearances.Add(OldItemAppearanceType.Border, border);
        }
    }
}
