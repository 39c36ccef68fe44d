// Stand-in for S7.Net.ErrorCode (S7netplus).
namespace S7.Net
{
    public enum ErrorCode
    {
        ConnectionError = 2,
        IPAddressNotAvailable = 3,
        ReadData = 30,
        WriteData = 50
    }
}
