// Stand-in for S7.Net.DataType (S7netplus): the S7 memory areas.
namespace S7.Net
{
    public enum DataType
    {
        Input = 129,
        Output = 130,
        Memory = 131,
        DataBlock = 132
    }
}
