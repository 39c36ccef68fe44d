/*
 * Recipe step modes: Fixed, Var, or UseEffectiveSteps.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeTypeStepType
    {
        Fixed,
        Var,
        UseEffectiveSteps
    }
}
