/*
 * Lets the user pick an image from the device gallery and shows it in an ImageDisplayer.
 * AskForImage opens the picker. GalleryPickCallback shows a modal on error; on a result it raises
 * the loading screen and loads the picked image. LoadImageCallback then either alerts on error or
 * passes the texture to UpdateDisplayImage, which displays it, marks the displayer dirty and hides
 * the loading screen.
 */
using EasyMobile;
using UnityEngine;

public class AndroidImageLoader : MonoBehaviour
{

    public ImageDisplayer displayer;
    public void AskForImage()
    {
        Debug.Log("ASK FOR IMAGE");
        Media.Gallery.Pick(GalleryPickCallback);
    }

    public void UpdateDisplayImage(Texture2D texture)
    {
        Debug.Log("TRY DISPLAY IMAGE");
        if (texture == null)
        {
            return;
        }

        Debug.Log("UPDATE DISPLAY IMAGE");

        displayer.Display(texture);
        // Marking dirty is what makes BasePatchInterface.PrepareRequest treat this image as a
        // changed value to send.
        displayer.SetDirty();
        InterfaceManager.Instance.ShowLoadingScreen(false);
    }

    /// <summary>
    /// An error shows a native alert, skips display and hides the loading screen.
    /// </summary>
    private void LoadImageCallback(string error, Texture2D image)
    {
        Debug.Log("LOAD IMAGE CALLBACK");
        Debug.Log(error);
        if (image != null)
        {
            Debug.Log(image.width);
            Debug.Log(image.height);
        }
        if (error != null)
        {
            Debug.Log("ERROR");
            NativeUI.Alert("Load Image", "Error: " + error);
            InterfaceManager.Instance.ShowLoadingScreen(false);
        }
        else
        {
            UpdateDisplayImage(image);
        }
    }
    
    public void GalleryPickCallback(string error, MediaResult[] result)
    {
        Debug.Log("GALLERY PICK CALLBACK");
        Debug.Log(error);
        Debug.Log(result);

        if (error != null)
        {
            InterfaceManager.Instance.RequestModal(error ?? "Unknown error.", null, null, "Annuler", "Valider");
        }
        else
        {
            Debug.Log("GALLERY PICK NO ERROR");
            if (result != null)
            {
                Debug.Log("RESULT");
                // Only the first picked item is loaded.
                Debug.Log(result[0]);
                InterfaceManager.Instance.ShowLoadingScreen(true);
                result[0].LoadImage(LoadImageCallback);
            }
            else
            {
                Debug.Log("NO RESULT");
            }
            
        }
    }
}
