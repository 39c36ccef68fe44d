// Stand-in for the CIP library's connect outcome: succeeded, or failed with a message.
namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class ConnectResult
    {
        public ConnectResult()
        {
            IsSucceeded = true;
        }

        public ConnectResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public bool IsSucceeded { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
