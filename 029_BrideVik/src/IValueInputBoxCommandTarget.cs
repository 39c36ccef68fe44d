/*
 * An input element that reports, checks and runs the commands it supports, each with parameters.
 */
using System.Windows;
using System.Windows.Input;


namespace BrideVik
{
	public interface IValueInputBoxCommandTarget : IInputElement
	{
		bool IsCommandSupported(ICommand command);
		bool CanExecute(ICommand command, object parameters);
		void Execute(ICommand command, object parameters);
	}
}
