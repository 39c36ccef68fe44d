// Stand-in for TwinCAT.Ads.AdsStream (Beckhoff TwinCAT.Ads): a memory stream of a given length.
using System.IO;

namespace TwinCAT.Ads
{
    public class AdsStream : MemoryStream
    {
        public AdsStream(int length)
            : base(length)
        {
            SetLength(length);
        }

        public AdsStream(byte[] buffer)
            : base(buffer)
        {
        }
    }
}
