using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads the take-action entries of the report as text and adds entries back from text, so a report
/// snapshot can be restored.
/// </summary>
public class CATManager : MonoBehaviour
{
    public DisplayedList displayedList;

    /// <summary>
    /// Labels in the order they were added.
    /// </summary>
    public List<string> GetEntriesList()
    {
        List<string> labels = new List<string>();
        foreach (SelectedEntry entry in displayedList.entries)
        {
            labels.Add(entry.label);
        }
        return labels;
    }

    public void AddEntryFromString(string entry)
    {
        displayedList.AddEntry(entry);
    }
}
