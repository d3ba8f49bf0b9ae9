/*
 * Video picker used during a call. On the local side it plays the selection and sends the clip's
 * list index and stop orders through CallApp. PlayFromIndex plays a clip chosen by index, and
 * Start preselects the consultation animal's species.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;
using System;

public class VideoLibrary : VideoLibraryBase
{
    public CallApp callApp;
    public GetAnimalsList animalsList;
    public bool local = false;

    public void PlayCurrent()
    {
        // Needs a selected thumbnail; currentPicture is null until SelectVideo runs and after a
        // dropdown change.
        PlayVideo(currentPicture.data);

        if (local)
        {
            gameObject.SetActive(false);
            // IndexOf returns the first matching position, so the index refers to the first
            // occurrence of that entry in libraryData.library.
            callApp.SendVideoOrder(libraryData.library.IndexOf(currentPicture.data));
        }
    }

    /// <summary>
    /// index must point into the same library list; an out-of-range value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal void PlayFromIndex(int index)
    {
        PlayVideo(libraryData.library[index]);
    }

    void Start()
    {
        // Fills the dropdown and the thumbnail list with the consulted animal's species.
        if (local)
        {
            animalsList.SetOption(callApp.callManager.consultation.animal.species.ToString());
            ShowSpecies(callApp.callManager.consultation.animal.species);
        }
    }

    public void RequestStopVideo()
    {   
        HideVideo(videoPlayer);

        // Only the local side sends the stop order.
        if (local)
        {
            callApp.SendVideoStopOrder();
        }
    }
}
