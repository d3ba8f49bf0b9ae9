/*
 * Once, at start, resizes this RectTransform to the preferred size of its TMP_Text.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TestFitter : MonoBehaviour
{
    TMP_Text text;
    RectTransform tr;
    IEnumerator Start()
    {
        text = GetComponent<TMP_Text>();
        tr = transform as RectTransform;
        // Waits for the end of the frame so the text has been generated before it is measured.
        yield return new WaitForEndOfFrame();
        tr.sizeDelta = text.GetPreferredValues();
    }

}
