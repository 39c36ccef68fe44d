/*
 * Builds a stacked list of version history entries from a sequence of release records, adding one
 * child panel per record in the order given. Before adding them, it sorts all parsed versions and
 * picks the lowest version of each distinct Major.Minor pair, and those entries are flagged when
 * their panel is constructed. The first panel added has its border removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BrideVik.Web.Interfaces;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for VersionsHistoryPanel.xaml
    /// </summary>
    public partial class VersionsHistoryPanel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionsHistoryPanel"/> class.
        /// </summary>
        public VersionsHistoryPanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Initializes the specified all software version infos.
        /// </summary>
        /// <param name="allSoftwareVersionInfos">All software version infos.</param>
        public void Initialize(IEnumerable<SoftwareVersionInfo> allSoftwareVersionInfos)
        {
            if (allSoftwareVersionInfos == null)
            {
                throw new ArgumentNullException(nameof(allSoftwareVersionInfos));
            }

            // Version.Parse throws on any version string it can't parse, so one malformed record
            // stops the whole panel from loading; the input is also enumerated twice.
            var majorVersions = this.GetMajorVersions(allSoftwareVersionInfos.Select(a => Version.Parse(a.Version)));

            bool isFirst = true;

            foreach (SoftwareVersionInfo versionInfo in allSoftwareVersionInfos)
            {
                string description = versionInfo.Description;
                description = description?.Replace("\t", "");

                // The flag matches by string, so a record is flagged only if its text equals
                // Version.ToString of the parsed value.
                var newVersionHistoryPanel = new VersionHistoryPanel(majorVersions.Contains(versionInfo.Version))
                {
                    ReleaseDate = versionInfo.PublishedOn?.ToShortDateString(),
                    Description = description,
                    Version = versionInfo.Version
                };
                // Only the first panel loses its border.
                if (isFirst)
                {
                    newVersionHistoryPanel.BorderThickness = new Thickness(0);
                }
                this.VersionInfosPanel.Children.Add(newVersionHistoryPanel);

                isFirst = false;
            }
        }

        /// <summary>
        /// Returns the lowest version of each Major.Minor pair, e.g. 1.0.1, 1.0.0, 2.0.0, 1.1.0
        /// gives 1.0.0, 1.1.0, 2.0.0; empty input gives an empty list.
        /// </summary>
        private List<string> GetMajorVersions(IEnumerable<Version> allVersions)
        {
            var orderedVersions = new List<Version>(allVersions.OrderBy(a => a));

            Version currentMajorVersion = null;
            var majorVersions = new List<Version>();

            foreach (Version version in orderedVersions)
            {
                // The smallest version always starts a new group.
                if (currentMajorVersion == null)
                {
                    currentMajorVersion = version;
                    majorVersions.Add(version);
                }
                else if (currentMajorVersion.Major != version.Major || currentMajorVersion.Minor != version.Minor)
                {
                    // Because the list is sorted, the first version seen for a new Major.Minor
                    // pair is that group's lowest; build and revision differences are ignored.
                    currentMajorVersion = version;
                    majorVersions.Add(version);
                }
            }

            // Strings are compared against the raw Version field of each record.
            return majorVersions.Select(a => a.ToString())
                                .ToList();
        }

        #endregion
    }
}
