/*
 * Holds the header details of a recipe dataset file: the name and optional version taken from its
 * file name, plus the type, author, timestamp and text attributes read from the file.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public class RecipeDatasetFileInfo
    {
        public string Name { get; set; }
        public int? Version { get; set; }

        public DateTime ModifiedOnUtc { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public string CreatedBy { get; set; }

        public string RecipeType { get; set; }
        public string RecipeTypeVersion { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
    }
}
