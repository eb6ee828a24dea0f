// Stand-in for Microsoft.Bcl.Async's TaskEx (not served): hands on to the framework's Task.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task<TResult> FromResult<TResult>(TResult result) => Task.FromResult(result);
    }
}
