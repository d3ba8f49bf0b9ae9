/*
 * Fills and shows a summary pop-up for a new consultation from a
 * CreateConsultation.NewConsultInfos: animal icon, type, date and price text.
 */
using TMPro;
using UnityEngine;

public class CreateConsultPopUp : MonoBehaviour
{
    [SerializeField] private AnimalIcon animalIcon;
    [SerializeField] private TMP_Text typeText;
    [SerializeField] private TMP_Text dateText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private GameObject clientWillPay;
    
    public void Display(CreateConsultation.NewConsultInfos infos)
    {
        animalIcon.Init(infos.animal, null);
        typeText.text = infos.consultType;
        dateText.text = infos.date;
        priceText.text = infos.price;
        // The payment notice hides only when the price text is exactly "0€". Any other text, such
        // as "0,00€", shows it.
        clientWillPay.SetActive(!infos.price.Equals("0€"));
        gameObject.SetActive(true);
    }
}
