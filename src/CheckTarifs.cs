/*
 * On Start and on each Check call, shows the prices warning when every tariff is zero, or when
 * there are none. A second warning shows when the clinic's partner string equals a fixed code.
 */
using UnityEngine;

public class CheckTarifs : MonoBehaviour
{
    public GameObject tarifsWarning;
    public GameObject drVetoWarning;

    void Start()
    {
        Check();
    }

    public void Check()
    {
        bool isEverythingNull = true;
        foreach (var item in ClinicManager.Instance.GetTarifs())
        {
            if(item.Value != 0)
            {
                isEverythingNull = false;
            }
        }
        tarifsWarning.SetActive(isEverythingNull);
        drVetoWarning.SetActive(ClinicManager.Instance.GetPartner() == "DRVETO");
    }

}
