using System;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Just a container for an actual placeholder value.
    /// </summary>
    public class GenericCommandParameter
    {
        /// <summary>
        /// The constructor throws on a null name; Value may be null.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Value given by the command activation.
        /// </summary>
        public object Value { get; }


        public GenericCommandParameter(string name, object value)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value;
        }
    }
}
