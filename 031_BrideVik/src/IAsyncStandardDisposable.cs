using System.Threading.Tasks;

namespace BrideVik
{

    /// <summary>
    /// Defines a standard AsyncDispose pattern like https://github.com/dotnet/corefx/issues/34795.
    /// </summary>
    public interface IAsyncStandardDisposable
    {

        /// <summary>
        /// Disposes this instance asynchronously.
        /// </summary>
        Task DisposeAsync();
    }

}
