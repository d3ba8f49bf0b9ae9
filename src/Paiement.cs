/*
 * Shows the payment screen and passes it the consultation data held by the assigned appointment
 * card.
 */
using UnityEngine;

public class Paiement : MonoBehaviour
{
    [SerializeField] private CustomPanel paiementScreen;
    [SerializeField] private RDVCard consultCard;

    public void ShowScreen()
    {
        InterfaceManager.Instance.ShowScreen(paiementScreen, consultCard.consultationData);
    }
}
