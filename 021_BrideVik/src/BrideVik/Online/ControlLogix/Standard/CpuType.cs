/*
 * Kinds of controller the driver can talk to.
 */
namespace BrideVik.Online.ControlLogix.Standard
{
  public enum CpuType
  {
    Micro800, ControlLogix, Slc500, SoftLogix_Unknown
  }
}
