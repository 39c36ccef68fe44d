/*
 * Reads and writes a model value by property name via reflection, with one name for export
 * (reading) and another for import (writing). Each side's PropertyInfo is looked up on first use
 * from the model object's runtime type and then cached. Reads return text unchanged and turn other
 * values into invariant-culture strings, and writes convert the incoming value to the property's
 * type.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace BrideVik.ImportExport
{
    public class DefaultImportExportModelValueAccessor : IImportExportModelValueAccessor
    {
        public string ExportPropertyName { get; private set; }
        public string ImportPropertyName { get; private set; }

        public object DefaultValue { get; private set; }


        private PropertyInfo m_ExportInfo = null;
        public PropertyInfo m_ImportInfo = null;


        public DefaultImportExportModelValueAccessor(string exportPropertyName, string importPropertyName, object defaultValue)
        {
            if (exportPropertyName == null)
                throw new ArgumentNullException(nameof(exportPropertyName));

            if (importPropertyName == null)
                throw new ArgumentNullException(nameof(importPropertyName));

            ExportPropertyName = exportPropertyName;
            ImportPropertyName = importPropertyName;
            DefaultValue = defaultValue; // do not copy
        }



        //Used for direct binding to export values
        public object GetValue(object modelObject)
        {
            if (modelObject == null)
                throw new ArgumentNullException(nameof(modelObject));

            // The lookup uses the type of the first object passed, and later objects reuse that
            // cached PropertyInfo.
            if (m_ExportInfo == null)
            {
                m_ExportInfo = modelObject.GetType().GetProperty(ExportPropertyName);
            }

            object result = m_ExportInfo.GetValue(modelObject);

            if (result is IMultiLanguageText)
            {
                return result;
            }
            else if (result is string)
            {
                return result;
            }
            else
            {
                // Any other value becomes its invariant-culture string, so 1.5 becomes "1.5"
                // whatever the UI culture is.
                return System.Convert.ChangeType(result, typeof(string), CultureInfo.InvariantCulture);
            }
        }

        public void SetValue(object modelObject, object newValue)
        {
            if (modelObject == null)
                throw new ArgumentNullException(nameof(modelObject));

            if (m_ImportInfo == null)
            {
                m_ImportInfo = modelObject.GetType().GetProperty(ImportPropertyName);
            }

            // Conversion happens only when the runtime type differs: a string "42" written to an
            // int property becomes 42, and null is passed through unchanged.
            if (newValue != null && newValue.GetType() != m_ImportInfo.PropertyType)
            {
                newValue = System.Convert.ChangeType(newValue, m_ImportInfo.PropertyType, CultureInfo.InvariantCulture);
            }

            m_ImportInfo.SetValue(modelObject, newValue);
        }







    }
}
