/*
 * Shows a popup after a hang-up with a 15-second countdown and enables the refresh button when
 * time runs out. A separate pause object can be shown alongside it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HangUpPopUp : MonoBehaviour
{
    private float timer = 15;
    [SerializeField] private TMP_Text countdown;
    [SerializeField] private TMP_Text message;
    [SerializeField] private Button refreshButton;
    [SerializeField] private GameObject pauseObject;

    private bool started = false;

	public void DisplayPause() {
		this.pauseObject.SetActive(true);
	}

    public void Display()
    {
        // A second Display before Hide is ignored, so the countdown does not restart.
        if (started)
        {
            return;
        }
        started = true;
        this.gameObject.SetActive(true);

        timer = 15;
        countdown.gameObject.SetActive(true);
        message.text = "Vous pourrez actualiser l'appel dans : ";
        refreshButton.interactable = false;
    }

    private void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            // The cast truncates, so 14.7 seconds left shows "14 sec".
            countdown.text = $"{(int) timer} sec";

            if (timer <= 0f)
            {
                timer = 0f;
                countdown.gameObject.SetActive(false);
                message.text = "Vous pouvez actualiser l'appel.";
                refreshButton.interactable = true;
            }
        }
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);

		if (this.pauseObject != null) {
			this.pauseObject.SetActive(false);
		}

        // Clearing started lets the next Display reset the timer to 15.
        started = false;
    }
}
