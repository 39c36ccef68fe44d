// Stand-in for S7.Net.CpuType (S7netplus): the S7 CPU families.
namespace S7.Net
{
    public enum CpuType
    {
        S7200 = 0,
        Logo0BA8 = 1,
        S7200Smart = 2,
        S7300 = 10,
        S7400 = 20,
        S71200 = 30,
        S71500 = 40
    }
}
