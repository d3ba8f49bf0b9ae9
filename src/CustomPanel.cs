/*
 * Fades every Graphic under the panel to transparent together and runs the callback when all fades
 * finish.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CustomPanel : MonoBehaviour
{
    public bool hasHeader;
    public GameObject returnPanel;
    Graphic[] graphics;

    void Start()
    {
        // Includes inactive children; FadeToZero relies on this having run.
        graphics = GetComponentsInChildren<Graphic>(true);
    }

    public void FadeToZero(float duration, Action callback)
    {
        Sequence s = DOTween.Sequence();
        foreach (Graphic g in graphics)
        {
            s.Join(g.DOFade(0, duration));
        }

        s.OnComplete(() => {
            callback();
        });
    }
}
