/*
 * Factories for JSON-oriented UnityWebRequest objects. Each one returns an unsent request with a
 * buffered download handler, and the caller is responsible for sending it and disposing it.
 */
using System;
using System.Text;
using UnityEngine.Networking;

namespace Utils
{
    public static class UnityWebRequestHelper
    {
        public static UnityWebRequest Get(Uri uri)
        {
            // AbsoluteUri needs an absolute Uri; passing a relative one throws
            // InvalidOperationException.
            var webRequest = new UnityWebRequest
            {
                url = uri.AbsoluteUri,
                method = UnityWebRequest.kHttpVerbGET,
                downloadHandler = new DownloadHandlerBuffer()
            };

            //Assume Json results
            webRequest.SetRequestHeader("Accept", "application/json");

            return webRequest;
        }

        public static UnityWebRequest Post(Uri uri, string json)
        {
            // The JSON string is encoded as UTF-8 bytes for the raw upload body, which matches the
            // Content-Type header set below.
            var webRequest = new UnityWebRequest
            {
                url = uri.AbsoluteUri,
                method = UnityWebRequest.kHttpVerbPOST,
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json))
            };

            //Assume Json results
            webRequest.SetRequestHeader("Accept", "application/json");
            webRequest.SetRequestHeader("Content-Type", "application/json");

            return webRequest;
        }
        
        
    }
}
