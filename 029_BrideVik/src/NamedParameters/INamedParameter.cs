/*
 * A named parameter with a description, a string value, a validity check for candidate values and
 * change notification.
 */
using System.ComponentModel;

using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.NamedParameters
{
    public interface INamedParameter : INotifyPropertyChanged
    {
        OnlineNamedParameterDescription Description { get; }
        string Value { get; set; }

        bool IsValueValid(string newValue);
    }
}
