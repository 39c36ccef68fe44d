// Stand-in for TwinCAT.Ads.TcAdsSymbolInfoCollection (Beckhoff TwinCAT.Ads).
using System.Collections.ObjectModel;

namespace TwinCAT.Ads
{
    public class TcAdsSymbolInfoCollection : Collection<TcAdsSymbolInfo>
    {
    }
}
