/*
 * Each frame, this RectTransform copies the size and anchored position of another one, so it
 * follows that one's layout.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour
{
    [SerializeField]
    private RectTransform toCopy;

    void Update()
    {
        (transform as RectTransform).sizeDelta = toCopy.sizeDelta;
        (transform as RectTransform).anchoredPosition = toCopy.anchoredPosition;

    }
}
