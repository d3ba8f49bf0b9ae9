/*
 * Always mirrors this RectTransform horizontally, and also flips it vertically while the local
 * camera faces front. It starts front-facing and updates on each changedSelfState event.
 */
using UnityEngine;

public class IOSAdjust : MonoBehaviour
{
    [SerializeField] private CallStateHandler stateHandler;
    void Awake()
    {
        stateHandler.changedSelfState += (state) => FixCamera(state.isFrontFacing);
        FixCamera(true);
    }

    private void FixCamera(bool isFrontFacing)
    {
        if (isFrontFacing)
        {
            (transform as RectTransform).localScale = new Vector3(-1, -1, 1);
        }
        else
        {
            (transform as RectTransform).localScale = new Vector3(-1, 1, 1);
        }
    }
}
