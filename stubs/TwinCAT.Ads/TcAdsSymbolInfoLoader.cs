// Stand-in for TwinCAT.Ads.TcAdsSymbolInfoLoader (Beckhoff TwinCAT.Ads): uploads the symbol table of the connected target.
namespace TwinCAT.Ads
{
    public class TcAdsSymbolInfoLoader
    {
        private readonly TcAdsClient m_Client;

        internal TcAdsSymbolInfoLoader(TcAdsClient client)
        {
            m_Client = client;
        }

        public TcAdsSymbolInfoCollection GetSymbols(bool forceReload)
        {
            var symbols = new TcAdsSymbolInfoCollection();
            foreach (var symbol in m_Client.GetDevice().Symbols)
                symbols.Add(symbol);
            return symbols;
        }
    }
}
