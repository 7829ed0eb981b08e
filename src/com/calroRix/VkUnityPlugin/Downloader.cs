/*
 * Sends a GET to a request's url in a coroutine, stores the finished UnityWebRequest on the
 * request and passes the request to its onFinished callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;

namespace com.calroRix.VkUnityPlugin
{
    public class Downloader : MonoBehaviour
    {
        public void download(DownloadRequest d)
        {
            StartCoroutine(_download(d));
        }
        IEnumerator _download(DownloadRequest d)
        {
            string url = d.url;
            using (var webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                d.DownloadResult=(webRequest);
                // The callback runs inside the using block, so DownloadResult is disposed once it
                // returns; read its data within the callback.
                d.onFinished?.Invoke(d);
            }

        }
    }
    
    /// <summary>
    /// Carries the url, the completion callback, the result and arbitrary caller data through one
    /// download.
    /// </summary>
    public class DownloadRequest
    {
        public string url { get; set; }
        public Action<DownloadRequest> onFinished{get;set;}
        public UnityWebRequest DownloadResult{get;set;}
        public Object[] CustomData{get;set;}
    }
}
