/*
 * Holds a label and a removal callback. RemoveEntry hands this entry back to the callback given to
 * Initiate, and does nothing if Initiate was never called.
 */
using System;
using UnityEngine;

public class SelectedEntry : MonoBehaviour
{
    public Action<SelectedEntry> removeFeedback;
    public string label;


    public void RemoveEntry()
    {
        removeFeedback?.Invoke(this);
    }

    internal void Initiate(Action<SelectedEntry> removeCallback, string entryText)
    {
        removeFeedback = removeCallback;
        label = entryText;

        // The visible text is looked up on the second child (index 1) of this transform.
        transform.GetChild(1).GetComponent<TMPro.TMP_Text>().text = entryText;
    }
}
