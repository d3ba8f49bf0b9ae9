/*
 * Animates a TMP_Text label as a call-in-progress indicator by cycling its trailing dots.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Funny : MonoBehaviour
{
    TMP_Text text;
    void Start()
    {
        text = GetComponent<TMP_Text>();
        StartCoroutine(MoveText());
    }

    private IEnumerator MoveText() {
        // Loops forever at four states per second, one cycle each second, until the coroutine's
        // object is disabled or destroyed.
        do {
            text.text = "Appel en cours...";
            yield return new WaitForSeconds(0.25f);
            text.text = "Appel en cours";
            yield return new WaitForSeconds(0.25f);
            text.text = "Appel en cours.";
            yield return new WaitForSeconds(0.25f);
            text.text = "Appel en cours..";
            yield return new WaitForSeconds(0.25f);
        } while (true);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
