// Stand-in for TwinCAT.Ads.AdsBinaryWriter (Beckhoff TwinCAT.Ads): writes PLC strings and DATE values.
using System;
using System.IO;
using System.Text;

namespace TwinCAT.Ads
{
    public class AdsBinaryWriter : BinaryWriter
    {
        public AdsBinaryWriter(AdsStream stream)
            : base(stream)
        {
        }

        /// <summary>Writes a PLC DATE: seconds since 1970-01-01.</summary>
        public void WritePlcType(DateTime value)
        {
            Write((uint)(value - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>Writes the text into a zero-padded buffer of length bytes, keeping one byte for the terminator.</summary>
        public void WritePlcString(string value, int length)
        {
            byte[] buffer = new byte[length];
            byte[] text = Encoding.Default.GetBytes(value ?? "");
            Array.Copy(text, buffer, Math.Min(text.Length, length - 1));
            Write(buffer);
        }
    }
}
