/*
 * Declares an attribute usable on any target, with an empty constructor, one settable Conditional
 * flag and no behavior.
 */
using System;
using System.Linq;
namespace BrideVik.Web.Interfaces
{
    /// <summary>Stop removal</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : System.Attribute
    {
        public PreserveAttribute()
        {
        }

        /// <summary>Field conditional stops removal</summary>
        public bool Conditional { get; set; }
    }
}
