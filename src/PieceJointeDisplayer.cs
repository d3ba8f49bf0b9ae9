/*
 * Activates its own GameObject first, then passes the texture to the assigned ImageDisplayer.
 */
using UnityEngine;

public class PieceJointeDisplayer : MonoBehaviour
{
    [SerializeField]
    private ImageDisplayer displayer;

    public void Display(Texture2D image)
    {
        gameObject.SetActive (true);
        displayer.Display(image);
    }
}
