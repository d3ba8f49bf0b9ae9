/*
 * Slideshow. Children of slidesTransform are the slides, and Image children of slideDotsIndicator
 * are the position dots. Start collects the dots and, when transitionTime is nonzero, calls
 * NextSlide every transitionTime seconds until the object is disabled. SetSlide cross-fades every
 * Graphic of the current and target slides and highlights the matching dot.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Newtonsoft.Json.Linq;

public class SlidesManager : MonoBehaviour
{
    public Transform slidesTransform;
    public GameObject slideDotsIndicator;

    /// <summary>
    /// Starts at 0, so the first transition fades out the first child.
    /// </summary>
    int curIndex = 0; 
    Image[] dots = null;

    [SerializeField]
    float transitionTime = 0;

    void SetSlide(int newIndex)
    {
        Sequence sqDisable = DOTween.Sequence();

        // Joined tweens all start together, so every graphic of the old slide fades out over 0.5 s
        // at once.
        Graphic[] previousSlideContents = slidesTransform.GetChild(curIndex).GetComponentsInChildren<Graphic>();
        foreach (Graphic g in previousSlideContents)
        {
            sqDisable.Join(g.DOFade(0, .5f));
        }
        
        sqDisable.AppendInterval(.1f);

        // These are joined to the 0.1 s interval, which sits at 0.5 s, so the fade-ins start when
        // the fade-outs end and run from 0.5 s to 1.0 s.
        Graphic[] nextSlideContents = slidesTransform.GetChild(newIndex).GetComponentsInChildren<Graphic>();
        foreach (Graphic g in nextSlideContents)
        {
            sqDisable.Join(g.DOFade(1, .5f));
        }

        // update dots 
        for (int i = 0; i < dots.Length; ++i)
        {
            Color c = dots[i].color;
            // Dots are matched to slides by index: the dot at newIndex is opaque and the others
            // are at 20% alpha.
            c.a = (i == newIndex)  ? 1 : 0.2f;
            dots[i].color = c;
        }

        curIndex = newIndex;
    }
        
    public void NextSlide()
    {
        // Wraps after the last child: with 3 slides, index 2 goes back to 0.
        int newIndex = curIndex + 1;

        if(newIndex >= slidesTransform.childCount)
        {
            newIndex = 0;
        }

        SetSlide(newIndex);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(NextSlide));
    }

    void Start()
    {
        dots = slideDotsIndicator.GetComponentsInChildren<Image>();

        // A transitionTime of 0 disables auto-advance, leaving NextSlide to outside callers.
        if (transitionTime != 0)
        {
            InvokeRepeating(nameof(NextSlide), transitionTime, transitionTime);
        }
    }

}
