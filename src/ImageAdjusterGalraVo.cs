using UnityEngine;

public class ImageAdjusterGalraVo : MonoBehaviour {
	[SerializeField] private CallStateHandler stateHandler;
    // Start is called before the first frame update
    void Start()
    {
        // The remote image is flipped vertically when the other side uses its back camera; the
        // subscription is never removed.
        stateHandler.changedOtherState += (state) => {
            if (state.isFrontFacing) {
                (transform as RectTransform).localScale = new Vector3(1, 1, 1);
            } else {
                (transform as RectTransform).localScale = new Vector3(1, -1, 1);
            }
        };
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
