/*
 * Picks images from the device gallery and gives each one to the chat manager as a JPEG attachment
 * named after its file. AskForImage opens the picker. GalleryPickCallback then shows an error
 * modal if the picker reports an error. Otherwise it shows the loading screen and starts an
 * asynchronous load for every picked image. Each texture that loads is encoded to JPEG and added
 * through AddPieceJointe.
 */
using EasyMobile;
using System;
using System.IO;
using UnityEngine;

public class MobilePieceJointeJoiner : MonoBehaviour
{
    [SerializeField]
    private TchatsManager manager;

    public void AskForImage()
    {
        Debug.Log("ASK FOR IMAGE");

        Media.Gallery.Pick(GalleryPickCallback);
    }

    public void GalleryPickCallback(string error, MediaResult[] result)
    {
        Debug.Log("GALLERY PICK CALLBACK");
        Debug.Log(error);
        Debug.Log(result);
        if (error != null)
        {
            // The error is non-null on this branch, so the fallback text is never used. The modal
            // gets null for its two middle arguments.
            InterfaceManager.Instance.RequestModal (error ?? "Unknown error.", null, null, "Annuler", "Valider");
        }
        else
        {
            Debug.Log("GALLERY PICK NO ERROR");
            if (result != null)
            {
                Debug.Log("RESULT");
                // This reads the first element, so it relies on the result array holding at least
                // one item.
                Debug.Log(result[0]);
                // The loading screen is turned on once, before any load starts. This file hides it
                // only on a failed load.
                InterfaceManager.Instance.ShowLoadingScreen(true);
                foreach (var r in result)
                {
                    // Images load asynchronously, one callback each; a failed load is dropped
                    // while the others still attach, and hides the loading screen too.
                    r.LoadImage(delegate(string err, Texture2D texture)
                    {
                        if (err == null)
                        {
                            // The attachment name comes from the last segment of the media Uri,
                            // and the bytes are the texture re-encoded as JPEG.
                            manager.AddPieceJointe(Path.GetFileName(r.Uri), texture.EncodeToJPG());
                        }
                        else
                        {
                            InterfaceManager.Instance.ShowLoadingScreen(false);
                        }
                    });
                }
            }
            else
            {
                Debug.Log("NO RESULT");
            }
        }
    }
}
