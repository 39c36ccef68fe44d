namespace BrideVik
{
    /// <summary>
    /// Outcome of one attempt run by <see cref="RetryExecuter"/>.
    /// </summary>
    public sealed class RetryExecuterResult<T>
    {
        public RetryExecuterResult(bool isSucceeded, bool shouldRetry, T value = default(T))
        {
            IsSucceeded = isSucceeded;
            ShouldRetry = shouldRetry;
            Value = value;
        }

        public bool IsSucceeded { get; }
        public bool ShouldRetry { get; }
        public T Value { get; }
    }
}
