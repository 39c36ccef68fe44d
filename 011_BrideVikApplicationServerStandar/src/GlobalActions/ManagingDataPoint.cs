/*
 * Pairs a managing data point's type with its name; the recorder's loop reads values by this name
 * on every pass.
 */
using BrideVik.ApplicationServer.Interfaces;
using System;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public class ManagingDataPoint
    {
        public ManagingDataPointType Type { get; private set; }
        public string Name { get; private set; }
        public ManagingDataPoint(ManagingDataPointType type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
