/*
 * Signature pad. Each time the object is enabled, the drawing canvas is cleared. Validate copies
 * the drawn texture into a new Texture2D, gives it to ImageDisplayer, marks the displayer dirty
 * and hides this panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SignatureHandler : MonoBehaviour
{
    public ImageDisplayer displayer;

    public RawImage image;
    public FreeDraw.Drawable drawable;


    private void OnEnable()
    {
       drawable.ResetCanvas();
    }

    public void Validate()
    {        
        // The new texture has the drawn image's size and graphics format and no mipmaps. The cast
        // below requires mainTexture to be a Texture2D.
        Texture2D tex = new Texture2D(image.mainTexture.width, image.mainTexture.height, image.mainTexture.graphicsFormat, 0);
        tex.SetPixels((image.mainTexture as Texture2D).GetPixels());
        tex.Apply();
        displayer.Display(tex);
        displayer.SetDirty();
        gameObject.SetActive(false);
    }
}
