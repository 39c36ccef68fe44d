/*
 * One published software version: a name, an optional publish date, version and description
 * strings, and a download path.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class SoftwareVersionInfo
    {
        public string SoftwareName { get; set; }

        public DateTime? PublishedOn { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string DownloadPath { get; set; }
    }
}
