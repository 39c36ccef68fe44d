/*
 * Holds a namespace's name, status, creation time and region as settable properties.
 */
using System;
namespace BrideVik.Web.Interfaces
{
    public class NamespaceData
    {
        public string Name { get; set; }

        public string Status { get; set; }

        public DateTime CreatedOn { get; set; }

        public string Region { get; set; }
    }
}
