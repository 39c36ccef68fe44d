// Stand-in for TwinCAT.Ads.AdsDatatypeId (Beckhoff TwinCAT.Ads): the ADS base type ids used by the Beckhoff driver.
namespace TwinCAT.Ads
{
    public enum AdsDatatypeId
    {
        ADST_INT16 = 2,
        ADST_INT32 = 3,
        ADST_REAL32 = 4,
        ADST_REAL64 = 5,
        ADST_INT8 = 16,
        ADST_UINT8 = 17,
        ADST_UINT16 = 18,
        ADST_UINT32 = 19,
        ADST_INT64 = 20,
        ADST_UINT64 = 21,
        ADST_STRING = 30,
        ADST_WSTRING = 31,
        ADST_BIT = 33,
        ADST_BIGTYPE = 65
    }
}
