/*
 * Fills a CompanyProfileInfo from an XML file whose root holds Property elements, each naming a
 * property and a value. Each element is mapped by reflection onto the public property of that
 * name, and the value is converted from string when that property is not a string. A failure while
 * loading or applying stops the read and returns the object as filled so far, with untouched
 * properties left at their defaults.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using System.Diagnostics;
namespace BrideVik.Web.Interfaces
{
    public static class CompanyProfileReader
    {
        public static CompanyProfileInfo ReadCompanyProfile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            var companyProfileInfo = new CompanyProfileInfo();

            try
            {
                var doc = XDocument.Load(filePath);
                if (doc.Root != null)
                {
                    foreach (var propertyElement in doc.Root.Elements())
                    {
                        // A child with any other name throws, and the catch below turns that into
                        // returning the partly filled object.
                        if (propertyElement.Name != "Property") throw new NotSupportedException();

                        ApplyProperty(companyProfileInfo, propertyElement);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Fail($"{nameof(filePath)}: {filePath}; {ex}");
                // We have no config files, e.g. in a mega-rest+swagger-project! Use defaults
            }
            return companyProfileInfo;
        }

        private static void ApplyProperty(CompanyProfileInfo companyProfileInfo, XElement propertyElement)
        {
            // A missing name or value attribute throws on .Value and ends the whole read.
            var name = propertyElement.Attribute("name").Value;
            var value = propertyElement.Attribute("value").Value;
            // Names that match no property are skipped and trip an assertion only in debug builds.
            var companyPropertyInfo = typeof(CompanyProfileInfo).GetProperty(name);
            if (companyPropertyInfo != null)
            {
                object actualValue = value;
                if (typeof(string) != companyPropertyInfo.PropertyType)
                {
                    actualValue = Convert.ChangeType(value, companyPropertyInfo.PropertyType);
                }
                companyPropertyInfo.SetValue(companyProfileInfo, actualValue);
            }
            else
            {
                Debug.Assert(false, $"{nameof(name)}: {name}; {nameof(value)}: {value}");
            }
        }
    }
}
