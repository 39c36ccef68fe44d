// Stand-in for S7.Net.PlcException (S7netplus): a failed PLC request and its error code.
using System;

namespace S7.Net
{
    public class PlcException : Exception
    {
        public PlcException(ErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; private set; }
    }
}
