/*
 * Video library that selects the cat species on Awake, plays the current picture's data on request
 * and hides the video when stopped.
 */
using UnityEngine;
using TMPro;
using FullSerializer;

public class LocalVideoLibrary : VideoLibraryBase
{
    public TMP_Text videoTitle;

    void Awake()
    {
        ShowSpecies(Animal.SPECIES.CAT);
    }

    public void StopVideo()
    {
        HideVideo();
    }

    public void PlayCurrent()
    {
        PlayVideo(currentPicture.data);
    }
}
