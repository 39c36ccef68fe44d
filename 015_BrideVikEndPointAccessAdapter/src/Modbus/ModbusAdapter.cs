/*
 * Wires the Modbus pieces together. Its static constructor registers the German and English text
 * files with TextService once, before the type is first used. The factory overrides return the
 * access adapter, the parameter support and an address-based data point support. Every data point
 * is treated as globally scoped, whatever its address or parameters.
 */
using System;
using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public sealed class ModbusAdapter : AdapterBase
    {
        static ModbusAdapter()
        {
            TextService.Init(new LanguageFileInfo[]
            {
                new LanguageFileInfo("de", "_TextService.Modbus-de-de.xml"),
                new LanguageFileInfo("en", "_TextService.Modbus-en-us.xml")
            });
        }

        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new ModbusAccessAdapter();
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new ModbusAccessSupport();
        }

        protected override IDataPointSupport CreateDataPointSupport()
        {
            return new DataPointAddressSupport();
        }

        public override DataPointContextType GetDataPointContextType(String address, IEnumerable<OnlineNamedParameter> parameters)
        {
            return DataPointContextType.Global;
        }
    }
}
