/*
 * Shows the current French date and time, rewritten every frame, with day and month names
 * capitalised by ToTitleCase.
 */
using System;

using System.Globalization;
using TMPro;
using UnityEngine;

public class CurrentDateTime : MonoBehaviour
{
    TMP_Text text;
    UnityEngine.UI.ContentSizeFitter contentSizeFitter;

    void Start()
    {
        text = GetComponent<TMP_Text>();
        contentSizeFitter = GetComponent<UnityEngine.UI.ContentSizeFitter>();

        SetText();
        // The fitter sizes the text once, to the first string, and is then disabled, so later
        // updates keep that width.
        contentSizeFitter.SetLayoutHorizontal();
        contentSizeFitter.enabled = false;

    }


    void SetText()
    {
        DateTime now = DateTime.Now;

        text.text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(now.ToString("dddd d MMMM yyyy - HH:mm:ss", CultureInfo.CreateSpecificCulture("fr-FR")));
    }

    // Update is called once per frame
    void Update()
    {
        SetText();
    }
}
