/*
 * Encodes a data point into a native address string of the form name=address;type=data type and
 * decodes such strings back into an address plus an optional data type. The converter builds these
 * strings only outside Custom operation mode. Decoding accepts any string and falls back to the
 * raw text with no type when it does not fit the format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using IDataPointAddressConverter = BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter.IDataPointAddressConverter;
using AddressConverterDataPointDescription = BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter.AddressConverterDataPointDescription;
using AddressConverterDataType = BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter.AddressConverterDataType;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    internal class DataPointAddressConverter : IDataPointAddressConverter
    {
        #region Fields

        private const string m_NameParameter = "name";
        private const string m_TypeParameter = "type";

        #endregion

        #region IDataPointAddressConverter Member

        public IEnumerable<string> GetConvertedNativeAddressesOrNull(IEnumerable<AddressConverterDataPointDescription> allDataPoints, IEnumerable<OnlineNamedParameter> adapterParameters)
        {
            // Returns null when GetParameter yields Custom. Otherwise it returns one native
            // address per data point, in input order, built eagerly by ToArray.
            if (StandardWebHttpUtilities.GetParameter(adapterParameters, StandardWebHttpParameterNames.OperationModeParameterName,
                    OperationMode.Custom) == OperationMode.Custom)
            {
                return null;
            }

            return allDataPoints.Select(a => BuildNativeAddress(a.DataPointName, a.DisplayAddress, a.DataType)).ToArray();
        }

        #endregion

        #region Statics

        public static DataPointDescription GetDataPointDescription(string nativeAddress)
        {
            // nativeAddress must not be null, since StartsWith runs outside the try. Strings not
            // starting with name pass through as plain addresses with no type.
            if (!nativeAddress.StartsWith(m_NameParameter))
            {
                return new DataPointDescription(nativeAddress, null);
            }

            try
            {
                var parts = nativeAddress.Split(';');

                // The first part is split only at its first =, so name=a=b;type=X keeps a=b as the
                // address. An address containing ; shifts the parts: name=a;b;type=X reads
                // parts[1] as b, finds no =, and falls back.
                var address = parts[0].Split(new[] { '=' }, 2)[1];
                var dataTypeString = parts[1].Split('=')[1];

                // Enum.Parse is case-sensitive here and also accepts numeric text; any parse
                // failure lands in the catch.
                var dataType = (AddressConverterDataType) Enum.Parse(typeof(AddressConverterDataType), dataTypeString);

                return new DataPointDescription(address, dataType);
            }
            catch (Exception)
            {
                return new DataPointDescription(nativeAddress, null);
            }
        }

        public static string BuildNativeAddress(string dataPointName, string displayAddress, AddressConverterDataType dataType)
        {
            if (string.IsNullOrEmpty(displayAddress))
            {
                displayAddress = dataPointName;
            }

            // Example: name Pump1 with an empty display address gives name=Pump1;type= followed by
            // the enum member name. GetDataPointDescription turns that back into address Pump1
            // with the same type.
            return $"{m_NameParameter}={displayAddress};{m_TypeParameter}={dataType}";
        }

        #endregion
    }

    /// <summary>
    /// Immutable result of decoding; DataType is null when the native address carried no
    /// recognizable type.
    /// </summary>
    internal sealed class DataPointDescription
    {
        #region Init

        public DataPointDescription(string address, AddressConverterDataType? dataType)
        {
            Address = address;
            DataType = dataType;
        }

        #endregion

        #region Properties

        public string Address { get; }
        public AddressConverterDataType? DataType { get; }

        #endregion
    }
}
