/*
 * Declares one parameterless Tick method that implementers receive calls on.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling {

  public interface ITickReceiver {
    void Tick();
  } // interface
}
