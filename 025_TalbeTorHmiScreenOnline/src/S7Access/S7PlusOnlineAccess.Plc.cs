/*
 * Holds the S7.Net client that Connect creates and Disconnect clears, readable through Plc.
 */
namespace TalbeTor.HmiScreen.Online.S7Access
{
    public sealed partial class S7PlusOnlineAccess
    {
        private S7.Net.Plc m_Plc;

        public S7.Net.Plc Plc
        {
            get { return this.m_Plc; }
        }
    }
}
