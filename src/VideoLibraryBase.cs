/*
 * Shared video picker logic. ShowSpecies rebuilds the thumbnails for one species, SelectVideo
 * keeps a single highlighted thumbnail and enables the button, and PlayVideo and HideVideo drive
 * the VideoPlayer. currentPicture is the shared selection, and it is cleared when the species
 * changes.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;

public abstract class VideoLibraryBase : MonoBehaviour
{
    public Transform thumbnailTransform;
    public VideoThumbnail thumbnailPrefab;
    public VideoPlayer videoPlayer;
    public Button button;
    public VideoDataLibrary libraryData;

    protected VideoThumbnail currentPicture;

    public GameObject noVideoGameObject;
        
    public void ShowSpecies( Animal.SPECIES species)
    {
        Debug.Log(species);
        // Destroy takes effect at the end of the frame, so the old thumbnails remain as children
        // while the new ones are added below.
        for (int i = thumbnailTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(thumbnailTransform.GetChild(i).gameObject);
        }

        bool someVideosFound = false;

        foreach (VideoData data in libraryData.library)
        {
            if (data.species == species)
            {
                someVideosFound = true;
                VideoThumbnail pic = Instantiate(thumbnailPrefab, thumbnailTransform);
                pic.FeedVideo(data, SelectVideo);
            }
        }
        // The placeholder is shown only when no entry matches the species.
        noVideoGameObject.SetActive(!someVideosFound);
    }

    public void ToggleVideoLibrary()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public void DropdownCallback(int newId)
    {
        // The dropdown value is cast directly to SPECIES, so the option order must follow the enum
        // values.
        ShowSpecies((Animal.SPECIES)newId);
        currentPicture = null;
        button.interactable = false;

    }

    protected void SelectVideo(VideoThumbnail picture)
    {
        // toggle off old selected one
        if (currentPicture != null)
        {
            currentPicture.ShowSelect(false);
        }

        // select
        currentPicture = picture;

        // toggle on new one
        currentPicture.ShowSelect(true);

        // enable validate button
        button.interactable = true;
    }

    /// <summary>
    /// The VideoPlayer parameter matches the loopPointReached signature so this method can serve as
    /// its handler. The argument is ignored, and the videoPlayer field is used instead.
    /// </summary>
    protected void HideVideo(VideoPlayer source = null)
    {
        videoPlayer.Stop();
        videoPlayer.clip = null;
        videoPlayer.gameObject.SetActive(false);
    }

    protected void PlayVideo( VideoData data)
    {
        videoPlayer.gameObject.SetActive(true);
        // Removing before adding keeps exactly one subscription across repeated plays; when the
        // clip ends, HideVideo runs.
        videoPlayer.loopPointReached -= HideVideo;
        videoPlayer.loopPointReached += HideVideo;
        // The URL is a fixed base followed by clipPath, with no escaping.
        videoPlayer.url = "http://videos.clinic-media.example/" + data.clipPath;
        videoPlayer.Play();
    }

}
