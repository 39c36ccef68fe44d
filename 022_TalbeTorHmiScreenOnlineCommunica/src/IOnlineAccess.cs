/*
 * Contract for reading and writing batches of online values, each call returning an
 * OnlineOperationResult.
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
