/*
 * Units for grid rows and columns: Auto, Star, Absolute, AutoExpandAll.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LayoutGridUnitType
    {
        Auto,
        Star,
        Absolute,
        AutoExpandAll
    }
}
