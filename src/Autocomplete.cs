using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Suggests the lines of textAsset that contain what is typed in the field, one button each; a
/// click adds the line to the displayed list and clears the field. Lines already in the list are
/// not suggested.
/// </summary>
public class Autocomplete : MonoBehaviour
{
    public TextAsset textAsset;
    public TMP_InputField inputField;
    public DisplayedList displayedList;
    public Transform suggestionsTransform;
    /// <summary>
    /// A button with a TMP_Text child for the suggested line.
    /// </summary>
    public Button suggestionPrefab;

    private List<string> choices;

    /// <summary>
    /// textAsset must be set before this runs; empty lines are skipped.
    /// </summary>
    protected virtual void Awake()
    {
        choices = new List<string>();
        foreach (string line in textAsset.text.Split('\n'))
        {
            string choice = line.Trim();
            if (choice.Length > 0)
            {
                choices.Add(choice);
            }
        }
        inputField.onValueChanged.AddListener(ShowSuggestions);
    }

    /// <summary>
    /// Matching ignores case; an empty or blank field shows no suggestion.
    /// </summary>
    private void ShowSuggestions(string typed)
    {
        foreach (Transform child in suggestionsTransform)
        {
            Destroy(child.gameObject);
        }
        typed = typed.Trim();
        if (typed.Length == 0)
        {
            return;
        }
        foreach (string choice in choices)
        {
            if (choice.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0
                && !displayedList.entries.Exists(entry => entry.label == choice))
            {
                Button suggestion = Instantiate(suggestionPrefab, suggestionsTransform);
                suggestion.GetComponentInChildren<TMP_Text>().text = choice;
                suggestion.onClick.AddListener(() => Choose(choice));
            }
        }
    }

    private void Choose(string choice)
    {
        displayedList.AddEntry(choice);
        // Setting the text fires onValueChanged, which clears the suggestions.
        inputField.text = "";
    }
}
