// Stand-in for TwinCAT.Ads.AdsDatatypeArrayInfo (Beckhoff TwinCAT.Ads): bounds of one array dimension.
namespace TwinCAT.Ads
{
    public class AdsDatatypeArrayInfo
    {
        public AdsDatatypeArrayInfo(uint lowerBound, uint elements)
        {
            LowerBound = lowerBound;
            Elements = elements;
        }

        public uint LowerBound { get; private set; }

        public uint Elements { get; private set; }
    }
}
