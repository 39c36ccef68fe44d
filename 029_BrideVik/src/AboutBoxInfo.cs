using System;
using System.Windows.Media;

namespace BrideVik;

public class AboutBoxInfo
{
    public ImageSource? ApplicationImage { get; set; }
    public string? ApplicationName { get; set; }
    public Version? Version { get; set; }
    /// <summary>
    /// Stored as a plain number; no range is enforced.
    /// </summary>
    public int CopyrightYear { get; set; }
}
