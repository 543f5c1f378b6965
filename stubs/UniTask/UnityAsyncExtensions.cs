// Stand-in for the async plug-in's UnityAsyncExtensions (Cysharp.Threading.Tasks): awaiting a web request.
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// Completes when the request has finished; the continuation returns to the game loop.
        /// </summary>
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            return asyncOperation.Task.GetAwaiter();
        }
    }
}
