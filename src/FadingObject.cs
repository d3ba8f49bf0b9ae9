/*
 * Fades a window's Graphics in or out with DOTween. Graphics are activated before a fade-in and
 * deactivated when a fade-out completes.
 */
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Gère une fenêtre fondue automatiquement 
/// </summary>
public class FadingObject : MonoBehaviour
{
    public float duration;

    public List<Graphic> graphics;
    
    void Awake()
    {
        graphics = new List<Graphic>();
        graphics.AddRange(GetComponents<Graphic>());
        // Only direct children are scanned; graphics deeper in the hierarchy are not faded.
        foreach (Transform child in transform)
        {
            graphics.AddRange(child.GetComponents<Graphic>());
        }
        Debug.Log(graphics.Count);
        // Starts hidden: a zero-length fade-out deactivates every collected graphic.
        Activate(false, 0);
    }
    public void Activate(bool shouldActivate, float overrideDuration = -1)
    {   
        foreach (Graphic g in  graphics)
        {
            
            if (shouldActivate)
                g.gameObject.SetActive(true);
            // An earlier fade still running is killed, so its end cannot hide the graphic again.
            g.DOKill();
            // -1 means use the duration field; any other value, including 0, overrides it.
            g.DOFade(shouldActivate ? 1 :0, overrideDuration != -1 ? overrideDuration : duration).onComplete +=
                () =>
                {
                    if (!shouldActivate)
                        g.gameObject.SetActive(false);
                };
        }
    }
}
