using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Represents a described End-Point-Adapter.
    /// </summary>
    public class InstalledAdapterDescription
    {
        /// <summary>
        /// Gets or sets the AdapterDescription.
        /// </summary>
        public EndPointAdapterPackageDescriptionData AdapterDescription { get; set; }

        /// <summary>
        /// Gets or sets the directory where the description is located at.
        /// </summary>
        public string Directory { get; set; }
        
        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> when the AdapterDescription was first installed.
        /// </summary>
        public DateTime InstalledOn { get; set; }
    }
}
