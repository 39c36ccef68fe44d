// Stand-in for TwinCAT.Ads.AdsBinaryReader (Beckhoff TwinCAT.Ads): reads PLC strings and DATE values.
using System;
using System.IO;
using System.Text;

namespace TwinCAT.Ads
{
    public class AdsBinaryReader : BinaryReader
    {
        public AdsBinaryReader(AdsStream stream)
            : base(stream)
        {
        }

        /// <summary>Reads a fixed-size STRING buffer; the text ends at the first NUL.</summary>
        public string ReadPlcString(int length)
        {
            string text = Encoding.Default.GetString(ReadBytes(length));
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>Reads a PLC DATE: seconds since 1970-01-01.</summary>
        public DateTime ReadPlcDATE()
        {
            return new DateTime(1970, 1, 1).AddSeconds(ReadUInt32());
        }
    }
}
