// Stand-in for the EasyMobile package parts the app calls: the device gallery picker
// (Media.Gallery.Pick) and native alerts (NativeUI.Alert). The picker is the device's own UI: it
// answers with the files the host queued (QueuePick), or stays open until the host
// answers; the callback runs in the next frame, as the OS hands the result back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace EasyMobile
{
    public static class Media
    {
        public static DeviceGallery Gallery { get; } = new DeviceGallery();
    }

    public sealed class DeviceGallery
    {
        readonly Queue<(string error, string[] paths)> answers = new Queue<(string, string[])>();
        Action<string, MediaResult[]> pending;

        /// <summary>Opens the gallery; the callback gets (error, picked items), (null, null) when the user cancels.</summary>
        public void Pick(Action<string, MediaResult[]> callback)
        {
            if (pending != null)
            {
                Player.Post(() => callback?.Invoke("Another gallery pick is in progress.", null));
                return;
            }
            pending = callback ?? ((e, r) => { });
            Debug.Log("[EasyMobile] Gallery picker opened");
            if (answers.Count > 0) Answer(answers.Dequeue());
        }

        /// <summary>The user picks these files (for the open picker, or the next one).</summary>
        public void QueuePick(params string[] paths) => Enqueue((null, paths));

        void Enqueue((string, string[]) answer)
        {
            if (pending != null) Answer(answer);
            else answers.Enqueue(answer);
        }

        void Answer((string error, string[] paths) answer)
        {
            Action<string, MediaResult[]> callback = pending;
            pending = null;
            MediaResult[] result = answer.paths == null || answer.paths.Length == 0
                ? null
                : Array.ConvertAll(answer.paths, p => new MediaResult(p));
            Player.Post(() => callback(answer.error, result));
        }
    }

    public sealed class MediaResult
    {
        internal MediaResult(string uri) { Uri = uri; }

        /// <summary>Where the picked item is (a file path here).</summary>
        public string Uri { get; }

        /// <summary>Reads and decodes the picked image off the main thread; the callback gets (error, texture) in a frame.</summary>
        public void LoadImage(Action<string, Texture2D> callback)
        {
            string path = Uri.StartsWith("file://") ? new System.Uri(Uri).LocalPath : Uri;
            Player.BeginWork();
            Task.Run(() =>
            {
                byte[] data = null;
                string error = null;
                try { data = File.ReadAllBytes(path); }
                catch (Exception e) { error = "Could not read " + Uri + ": " + e.Message; }
                Player.EndWork(() =>
                {
                    if (error != null) { callback(error, null); return; }
                    var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
                    if (texture.LoadImage(data)) callback(null, texture);
                    else callback("Could not decode the image " + Uri + ".", null);
                });
            });
        }
    }

    public static class NativeUI
    {
        /// <summary>Shows a native alert with one OK button (logged).</summary>
        public static void Alert(string title, string message)
        {
            Debug.Log("[NativeUI] Alert: " + title + " - " + message);
        }
    }
}
