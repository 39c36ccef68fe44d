using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="UsedImplicitlyAttribute"/> or <see cref="MeansImplicitUseAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself; WithMembers is Itself plus Members, value 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithInheritors = 4,
        WithMembers = Itself | Members
    }
}
