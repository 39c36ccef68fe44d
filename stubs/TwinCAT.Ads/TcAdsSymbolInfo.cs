// Stand-in for TwinCAT.Ads.TcAdsSymbolInfo (Beckhoff TwinCAT.Ads): one entry of a PLC's symbol table.
namespace TwinCAT.Ads
{
    public class TcAdsSymbolInfo
    {
        public TcAdsSymbolInfo(string name, string type, AdsDatatypeId datatype, int size, long indexGroup, long indexOffset,
            params AdsDatatypeArrayInfo[] arrayInfos)
        {
            Name = name;
            ShortName = name;
            Type = type;
            Datatype = datatype;
            Size = size;
            IndexGroup = indexGroup;
            IndexOffset = indexOffset;
            ArrayInfos = arrayInfos;
            SubSymbols = new TcAdsSymbolInfoCollection();
        }

        public string Name { get; private set; }

        /// <summary>The symbol's own name: the full name for a top-level symbol, the member name for a sub symbol.</summary>
        public string ShortName { get; set; }

        public string Type { get; private set; }

        public AdsDatatypeId Datatype { get; private set; }

        public int Size { get; private set; }

        public long IndexGroup { get; private set; }

        public long IndexOffset { get; private set; }

        public AdsDatatypeArrayInfo[] ArrayInfos { get; private set; }

        public bool IsArray
        {
            get { return ArrayInfos != null && ArrayInfos.Length > 0; }
        }

        public TcAdsSymbolInfoCollection SubSymbols { get; private set; }

        public int SubSymbolCount
        {
            get { return SubSymbols.Count; }
        }
    }
}
