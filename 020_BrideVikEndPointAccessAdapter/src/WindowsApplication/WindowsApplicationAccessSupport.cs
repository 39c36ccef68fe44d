/*
 * Tells the host which three parameters the Windows application adapter takes, checks entered
 * values and states that data points are identified by name. The parameter names and defaults come
 * from the constants of WindowsApplicationAccessAdapter, so they match what that class declares.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Parameters: the channel name the application listens on, the timeout and the data point
    /// context.
    /// </summary>
    public sealed class WindowsApplicationAccessSupport : IEndPointAccessSupport
    {
        public IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext)
        {
            // Only Global, Language and User are offered, each with its enum name as both value
            // and shown text; Global is the default.
            var contextTypes = new[] { DataPointContextType.Global, DataPointContextType.Language, DataPointContextType.User }
                .Select(a => new StandardValue(a.ToString(), a.ToString())).ToList();
            return new[]
            {
                new OnlineNamedParameterDescription(WindowsApplicationAccessAdapter.ChannelName, "Channel name", NamedParameterType.String, null, WindowsApplicationAccessAdapter.ChannelNameDefaultValue),
                new OnlineNamedParameterDescription(WindowsApplicationAccessAdapter.TimeoutMillisecondsParameterName, "Timeout (ms)", NamedParameterType.UseConverter, new Int32Converter(), WindowsApplicationAccessAdapter.TimeoutMillisecondsParameterNameDefaultValue.ToString()),
                new OnlineNamedParameterDescription(WindowsApplicationAccessAdapter.DataPointContextTypeParameterName, "Data point context", NamedParameterType.PredefinedValues, null, DataPointContextType.Global.ToString(), contextTypes),
            };
        }

        public bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter)
        {
            // Only the channel name is checked, and it must not be null, empty or whitespace;
            // every other parameter, and a null parameter, passes.
            return parameter?.Name != WindowsApplicationAccessAdapter.ChannelName || !string.IsNullOrWhiteSpace(parameter.Value);
        }

        public DataPointIdentificationType GetDataPointIdentificationType()
        {
            return DataPointIdentificationType.Name;
        }
    }
}
