// Stand-in for TwinCAT.Ads.AdsErrorException (Beckhoff TwinCAT.Ads): thrown when an ADS request fails.
using System;

namespace TwinCAT.Ads
{
    public class AdsErrorException : Exception
    {
        public AdsErrorException(string message, AdsErrorCode errorCode)
            : base(message + " (" + errorCode + ")")
        {
            ErrorCode = errorCode;
        }

        public AdsErrorCode ErrorCode { get; private set; }
    }
}
