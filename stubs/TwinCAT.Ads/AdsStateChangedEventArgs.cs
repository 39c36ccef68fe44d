// Stand-in for TwinCAT.Ads.AdsStateChangedEventArgs (Beckhoff TwinCAT.Ads).
using System;

namespace TwinCAT.Ads
{
    public class AdsStateChangedEventArgs : EventArgs
    {
    }
}
