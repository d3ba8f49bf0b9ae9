/*
 * Holds one attachment's bytes and shows its name. Delete hands this holder to the callback given
 * in Init, or does nothing if that callback is null.
 */
using TMPro;
using UnityEngine;

public class PieceJointeHolder : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;

    public byte[] data{ get; private set; }
    private System.Action<PieceJointeHolder> deleteCallback;

    public void Init(string pieceName, byte[] _data, System.Action<PieceJointeHolder> _deleteCallback)
    {
        text.text = pieceName;
        deleteCallback = _deleteCallback;
        data = _data;
    }

    public void Delete()
    {
        deleteCallback?.Invoke(this);
    }
}
