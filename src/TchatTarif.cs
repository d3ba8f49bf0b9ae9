/*
 * On each enable, shows the chat price from the clinic tariffs, converted and with two decimals;
 * the "priceTchat" key must exist.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TchatTarif : MonoBehaviour
{
    [SerializeField] private TMP_Text tchatTarif;

    private void OnEnable()
    {
        Dictionary<string, float> tarifs = ClinicManager.Instance.GetTarifs();
        tchatTarif.text = System.String.Format("{0:0.00}", Consultation.GetTTCPrice(tarifs["priceTchat"]));
    }
}
