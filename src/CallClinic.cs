using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CallClinic : MonoBehaviour
{
    public void OpenPhoneCall()
    {
        string fullPhone = OwnerManager.Instance.GetClinicPhone();

        string url = "";
        if (fullPhone.Contains("+33-0")){
            url = "tel://" + fullPhone.Replace("+33-0", "0");
        }
        else
        {
            url = "tel://" + fullPhone.Replace("+33-", "0");
        }
        UnityEngine.Application.OpenURL(url);
        Debug.Log(url);
    }

}
