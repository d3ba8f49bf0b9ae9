using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the pictures taken during the call, shows them as TakenPicture thumbnails and saves them
/// as "&lt;id&gt;-&lt;index&gt;.png" in persistentDataPath, beside the report drafts. Needs a
/// CallManager in the scene for the consultation id.
/// </summary>
public class PicturesRoaster : MonoBehaviour
{
    public TakenPicture picturePrefab;
    public Transform picturesTransform;

    private List<Texture2D> pictures = new List<Texture2D>();
    private TakenPicture selectedPicture;

    /// <summary>
    /// Stores the picture and adds its thumbnail after the previous ones.
    /// </summary>
    public void DisplayPicture(Texture2D picture)
    {
        StorePicture(picture);
        TakenPicture takenPicture = Instantiate(picturePrefab, picturesTransform);
        takenPicture.FeedPicture(picture, SelectPicture);
    }

    /// <summary>
    /// Keeps the picture without showing it.
    /// </summary>
    public void StorePicture(Texture2D picture)
    {
        pictures.Add(picture);
    }

    /// <summary>
    /// Writes every kept picture, rewriting the files of earlier ones.
    /// </summary>
    public void SavePictures()
    {
        for (int i = 0; i < pictures.Count; i++)
        {
            File.WriteAllBytes(GetPicturePath(i), pictures[i].EncodeToPNG());
        }
    }

    /// <summary>
    /// A copy of the list, in the order the pictures were taken.
    /// </summary>
    public List<Texture2D> GetPictures()
    {
        return new List<Texture2D>(pictures);
    }

    /// <summary>
    /// Forgets the pictures, deletes their files and removes the thumbnails.
    /// </summary>
    public void ClearPictures()
    {
        for (int i = 0; i < pictures.Count; i++)
        {
            string path = GetPicturePath(i);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        pictures.Clear();
        selectedPicture = null;
        foreach (Transform child in picturesTransform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// A click highlights the picture, unhighlights the previous one and toggles its tick, which
    /// decides whether the picture goes into the report.
    /// </summary>
    private void SelectPicture(TakenPicture picture)
    {
        if (selectedPicture != null)
        {
            selectedPicture.ShowSelect(false);
        }
        selectedPicture = picture;
        picture.ShowSelect(true);
        picture.ShowTick();
    }

    private string GetPicturePath(int index)
    {
        int consultationId = FindObjectOfType<CallManager>().consultation.id;
        return Path.Combine(Application.persistentDataPath, consultationId + "-" + index + ".png");
    }
}
