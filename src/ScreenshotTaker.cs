/*
 * Captures the current frame of the RawImage on this object, straightens it and passes it to
 * PicturesRoaster. Screenshot copies the source texture, gives it a quarter turn or a half turn
 * depending on its shape and on the camera state from CallStateHandler, and mirrors it when the
 * camera is not front facing. On the local side it then displays the picture and notifies CallApp;
 * otherwise it only stores it. Each helper builds a new texture and destroys the one it received,
 * so only the final texture is kept.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotTaker : MonoBehaviour {

    private RawImage source;

    public PicturesRoaster picturesRoaster;

    public bool local;

    public CallApp callApp;

    [SerializeField]
    CallStateHandler stateHandler;
        
    /// <summary>
    /// The RawImage is cached here, so Screenshot must not run before Start.
    /// </summary>
    void Start()
    {
        source = GetComponent<RawImage>();
    }


    /// <summary>
    /// Mirrors left to right: pixel (x, y) moves to (width-1-x, y). With a width of 4, column 0
    /// lands in column 3. It reads and writes one pixel per call.
    /// </summary>
    Texture2D FlipTexture(Texture2D original) 
    {
        Texture2D result = new Texture2D(original.width, original.height);

        for (int x = 0; x < result.width; x++) { 
            for (int y = 0; y < result.height; y++) { 
                result.SetPixel( result.width - x - 1, y, original.GetPixel(x, y) );
            }
        }
        result.Apply();
        // The source is a step of Screenshot's own copy, so it is released.
        Destroy(original);
        return result;
    }

    /// <summary>
    /// Builds a quarter-turned copy from the flat row-major pixel arrays. The result swaps width
    /// and height.
    /// </summary>
    private Texture2D rotateTexture(Texture2D originalTexture, bool clockwise) {
        Color32[] original = originalTexture.GetPixels32();
        Color32[] rotated = new Color32[original.Length];
        int w = originalTexture.width;
        int h = originalTexture.height;

        int iRotated, iOriginal;
 
        for (int j = 0; j < h; ++j) {
            for (int i = 0; i < w; ++i) {
                // This is i*h + (h-1-j): source column i becomes row i, and source row j becomes
                // column h-1-j. With w=4, h=2, pixel i=1, j=0 goes to index 3, which is row 1,
                // column 1 of the 2-wide result.
                iRotated = (i + 1) * h - j - 1;
                // When clockwise is set, the source is read back to front (a half turn) before the
                // same mapping, so the two directions differ by 180 degrees.
                iOriginal = clockwise ? original.Length - 1 - (j * w + i) : j * w + i;

                rotated[iRotated] = original[iOriginal];
            }
        }

        // The width is the old height and the height is the old width, matching the index mapping
        // above.
        Texture2D rotatedTexture = new Texture2D(h, w);
        rotatedTexture.SetPixels32(rotated);
        rotatedTexture.Apply();
        // The source is a step of Screenshot's own copy, so it is released.
        Destroy(originalTexture);
        return rotatedTexture;
    }


    [ContextMenu("Screenshot")]
    public void Screenshot()
    {
        // The copy keeps the source's size and format and has no mipmaps. The casts require
        // source.texture to be a Texture2D whose pixels can be read.
        Texture2D screenImage = new Texture2D(source.texture.width,
                                              source.texture.height,
                                              ((Texture2D)source.texture).format,
                                              false,
                                              false);

        CallStateHandler.CallState state = stateHandler.GetMobileState();
        screenImage.SetPixels(((Texture2D)source.texture).GetPixels());
        screenImage.Apply();

        // Landscape frames get one quarter turn. Non-Android devices and the Android back camera
        // turn clockwise; the Android front camera turns counterclockwise.
        if(screenImage.width > screenImage.height)
        {
            Debug.Log("rotate once");
           bool clockwise = false;
            if(state.isAndroid)
            {
                if(!state.isFrontFacing)
                {
                    clockwise = true;
                }
                else
                {
                    clockwise = false;
                }
            }
            else
            {
                clockwise = true;
            }
            screenImage = rotateTexture(screenImage, clockwise);
        }
        else
        {
            // Portrait or square frames get two clockwise quarter turns, which is a half turn.
            Debug.Log("180");
            screenImage = rotateTexture(screenImage, true);
            screenImage = rotateTexture(screenImage, true);
        }
         
        // Mirroring comes after rotation. The camera state is queried again here rather than
        // reusing state.
        if(!stateHandler.GetMobileState().isFrontFacing)
        {
            screenImage = FlipTexture(screenImage);
        }

        // The local side with a CallApp shows the picture at once, sends the screenshot order and
        // saves. Any other case stores the picture without displaying it, then saves.
        if (local && callApp != null)
        {
            picturesRoaster.DisplayPicture(screenImage);

            callApp.SendScreenshotOrder();
            picturesRoaster.SavePictures();
        }
        else
        {
            picturesRoaster.StorePicture(screenImage);
            picturesRoaster.SavePictures();
        }
    }
}
