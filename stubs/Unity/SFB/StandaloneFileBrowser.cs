// Stand-in for the StandaloneFileBrowser package (namespace SFB): the OS file dialogs. Each dialog
// takes the next answer the host queued (QueueOpen / QueueSave); with none queued the user cancels,
// which gives an empty array or an empty path, as the package does. Dialogs shown are logged.
using System.Collections.Generic;
using UnityEngine;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        static readonly Queue<string[]> opens = new Queue<string[]>();
        static readonly Queue<string> saves = new Queue<string>();

        /// <summary>The user picks these files in the next open dialog.</summary>
        public static void QueueOpen(params string[] paths) => opens.Enqueue(paths);

        /// <summary>The user chooses this path in the next save dialog.</summary>
        public static void QueueSave(string path) => saves.Enqueue(path);

        /// <summary>Open dialog; a single-selection dialog gives at most the first queued path.</summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            Show("Open: " + title + " [" + extension + "]" + (multiselect ? " (multiple)" : ""));
            if (opens.Count == 0) return new string[0];
            string[] paths = opens.Dequeue();
            return multiselect || paths.Length <= 1 ? paths : new[] { paths[0] };
        }

        /// <summary>Save dialog; the chosen path gets the extension when it has none.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            Show("Save: " + title + " [" + defaultName + (string.IsNullOrEmpty(extension) ? "" : "." + extension) + "]");
            if (saves.Count == 0) return "";
            string path = saves.Dequeue();
            if (!string.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(path) && !System.IO.Path.HasExtension(path)) path += "." + extension;
            return path;
        }

        static void Show(string dialog)
        {
            Debug.Log("[StandaloneFileBrowser] " + dialog);
        }
    }
}
