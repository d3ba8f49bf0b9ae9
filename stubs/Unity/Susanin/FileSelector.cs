// Stand-in for the Susanin File Selector Explorer (namespace Susanin.FSE): an in-app file browser
// whose chosen path is `result`. The user's choice is the host's part: Choose(path) on a selector,
// or FileSelector.QueuePick(path), the user's next choice, made in the next selector whose result is read.
using System.Collections.Generic;
using UnityEngine;

namespace Susanin.FSE
{
    public class FileSelector : MonoBehaviour
    {
        static readonly Queue<string> picks = new Queue<string>();
        string chosen;

        /// <summary>The user will pick this path in the next selector read.</summary>
        public static void QueuePick(string path) => picks.Enqueue(path);

        /// <summary>The user picks this path in this selector.</summary>
        public void Choose(string path)
        {
            chosen = path;
            Debug.Log("[FileSelector] " + name + ": " + path);
        }

        /// <summary>The chosen path (a queued pick is taken here); null when nothing was chosen.</summary>
        public string result
        {
            get
            {
                if (picks.Count > 0) Choose(picks.Dequeue());
                return chosen;
            }
        }
    }
}
