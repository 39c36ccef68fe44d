/*
 * Contract for reading and writing a batch of online values, each reporting one overall result.
 */
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccess
    {
        OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);
        OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
    }
}
