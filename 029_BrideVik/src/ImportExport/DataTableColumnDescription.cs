/*
 * Describes one column of an import/export table: a header text, an optional list of allowed
 * entries and an accessor that reads and writes the column's value on a model object. Two
 * constructors validate their arguments and build a DefaultImportExportModelValueAccessor from
 * property names, while the third accepts any accessor.
 */
using System;
using System.Collections.Generic;
using BrideVik.ImportExport;

namespace BrideVik.ImportExport
{
    public class DataTableColumnDescription
    {
        public IMultiLanguageText HeaderText { get; private set; }
        public IEnumerable<IEnumEntry> PossibleEntries { get; private set; }
        public IImportExportModelValueAccessor Accessor { get; private set; }

        public string Tag { get; set; }


        /// <summary>
        /// Resolves headerTextId to a text through TextService.UiInstance, then hands everything to
        /// the constructor below.
        /// </summary>
        public DataTableColumnDescription(string headerTextId, string exportPropertyName, string importPropertyName, IEnumerable<IEnumEntry> possibleEntries = null, object defaultValue = null) : this(TextService.UiInstance.GetText(headerTextId), exportPropertyName, importPropertyName, possibleEntries, defaultValue)
        {}


        public DataTableColumnDescription(IMultiLanguageText headerText, string exportPropertyName, string importPropertyName, IEnumerable<IEnumEntry> possibleEntries = null, object defaultValue = null)
        {
            if (headerText == null)
            {
                throw new ArgumentNullException(nameof(headerText));
            }

            if (exportPropertyName == null)
            {
                throw new ArgumentNullException(nameof(exportPropertyName));
            }

            if (importPropertyName == null)
            {
                throw new ArgumentNullException(nameof(importPropertyName));
            }

            HeaderText = headerText;

            // Use a default accordingly to the standard model structure
            Accessor = new DefaultImportExportModelValueAccessor(exportPropertyName, importPropertyName, defaultValue);

            PossibleEntries = possibleEntries;

            // Tag defaults to the import property name and can be overwritten afterwards, since
            // its setter is public.
            Tag = importPropertyName;
        }


        /// <summary>
        /// PossibleEntries and Tag are not set here, so both stay null unless Tag is assigned
        /// later.
        /// </summary>
        public DataTableColumnDescription(IMultiLanguageText headerText, IImportExportModelValueAccessor accessor)
        {
            if (headerText == null)
            {
                throw new ArgumentNullException(nameof(headerText));
            }

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            HeaderText = headerText; // Name of the field
            Accessor = accessor; // How to access this field
        }


    }
}
