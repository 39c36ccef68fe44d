/*
 * Input control contract: set up from a model object and description, then validated.
 */
namespace BrideVik
{
	public interface IInputControl
	{
		void Initialize(object modelObject, InputDescription description, bool isReadOnly);
		bool IsValid();
	}
}
