// Stand-in for the legacy UnityEngine.WWW class: a GET through the UnityWebRequest stand-in (http or
// file:// URL), started when constructed; a coroutine yields it until the download is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public bool isDone => request.isDone;
        public override bool keepWaiting => !request.isDone;
        public string error => request.error;
        public byte[] bytes => request.downloadHandler.data ?? new byte[0];
        public string text => request.downloadHandler.text ?? "";

        /// <summary>A new texture decoded from the downloaded PNG or JPEG bytes.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public void Dispose() => request.Dispose();
    }
}
