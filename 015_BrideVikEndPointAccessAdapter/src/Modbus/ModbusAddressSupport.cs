/*
 * Accepts serial port names in addition to whatever the base address check allows, and supplies a
 * fixed default address for new endpoints.
 */
using System;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public class ModbusAddressSupport : EndPointAddressSupport
    {
        public override String DefaultAddress
        {
            get { return "192.168.1.1"; }
        }

        public override bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, String newAddress)
        {
            if (IsComPort(newAddress))
                return true;

            return base.IsAddressOkay(feedbackContext, newAddress);
        }

        /// <summary>
        /// "COM" is stripped and the rest must parse as a Byte. So "com3" and a bare "3" pass,
        /// while "COM256" falls through to the base check.
        /// </summary>
        private bool IsComPort(String newAddress)
        {
            if (newAddress == null)     return false;

            newAddress = newAddress.ToUpperInvariant();
            newAddress = newAddress.Replace("COM", "");

            Byte tempByte;
            if (!Byte.TryParse(newAddress, out tempByte))
                return false;

            return true;
        }
    }
}
