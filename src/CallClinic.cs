using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CallClinic : MonoBehaviour
{
    public void OpenPhoneCall()
    {
        string fullPhone = OwnerManager.Instance.GetClinicPhone();

        string number = "";
        if (fullPhone.Contains("+33-0")){
            number = "tel://" + fullPhone.Replace("+33-0", "0");
        }
        else
        {
            number = "tel://" + fullPhone.Replace("+33-", "0");
        }
        UnityEngine.Application.OpenURL(number);
        Debug.Log(number);
    }

}
