/*
 * Declares a module-level attribute, allowed only once and not inherited, that keeps its integer
 * argument.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int a)
        {
            // Stores the argument in Version.
            Version = a;
        }
    }
}
