using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik
{
    /// <summary>
    /// Runs an action again while it fails and asks for a retry; the n-th retry waits
    /// n * waitTimeInMillisecondsFactor ms.
    /// </summary>
    public static class RetryExecuter
    {
        public static async Task<RetryExecuterResult<T>> ExecuteWithRetryAsync<T>(CancellationToken cancellationToken,
            Func<Task<RetryExecuterResult<T>>> action, int maximumNumberOfRetries = 3, int waitTimeInMillisecondsFactor = 1000)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            for (int retry = 0; ; retry++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = await action().ConfigureAwait(false);
                if (result.IsSucceeded || !result.ShouldRetry || retry >= maximumNumberOfRetries)
                    return result;
                await Task.Delay((retry + 1) * waitTimeInMillisecondsFactor, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
