/*
 * Shows a collapsible list of entries created from a prefab, with a "+" or "-" indicator. Every
 * change only sets a pending flag; the next Update flips the expanded state once, applies
 * visibility and forces layout rebuilds. Adding pre-sets the state to closed so that flip leaves
 * the list open. Removing pre-flips it so the flip restores the previous state and only refreshes
 * layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class DisplayedList : MonoBehaviour
{
    public GameObject expandedList;
    public TMP_Text expansionStatusIndicator;
    public RectTransform layoutToRefresh;
    public GameObject templatePrefab;

    private bool expanded = true;
    
    public List<SelectedEntry> entries;
    private bool shouldSwitch;
    
    public Action<string> addedEntry;
    public Action<string> removedEntry;

    void Awake()
    {
        entries = new List<SelectedEntry>();
        // With the pending switch, the first Update flips this to true, so the list starts open
        // and shows "-".
        expanded = false;
        shouldSwitch = true;
    }
    
    private void RemoveEntry(SelectedEntry entry)
    {
        removedEntry?.Invoke(entry.label);
        entries.Remove(entry);
        Destroy(entry.gameObject);

        expanded = !expanded;
        shouldSwitch = true;
        
        // Repeats the no-change refresh after the frame ends, when the destroyed entry no longer
        // takes part in layout.
        StartCoroutine(Refresh());
    }

    IEnumerator Refresh()
    {
        yield return new WaitForEndOfFrame();
        expanded = !expanded;
        shouldSwitch = true;
    }
    
    public void AddEntry(string entryText)
    {
        addedEntry?.Invoke(entryText);
        SelectedEntry entry = Instantiate(templatePrefab, expandedList.transform).GetComponent<SelectedEntry>();
        entry.Initiate(RemoveEntry, entryText);
        
        entries.Add(entry);
        expanded = false;
        shouldSwitch = true;
    }

    public void ToggleList()
    {
        shouldSwitch = true;
    }

    void Update()
    {
        if (shouldSwitch)
        {
            expanded = !expanded;

            expansionStatusIndicator.text = expanded ? "-" : "+";
            expandedList.SetActive(expanded);

            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutToRefresh);
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutToRefresh);
            LayoutRebuilder.ForceRebuildLayoutImmediate(expandedList.GetComponent<RectTransform>());
            LayoutRebuilder.MarkLayoutForRebuild(layoutToRefresh);
            
            shouldSwitch = false;
        }
    }
}
