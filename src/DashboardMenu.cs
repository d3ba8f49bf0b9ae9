/*
 * Switches dashboard pages: a DashboardButton's sibling index picks the child of dashboardContent
 * it shows.
 */
using UnityEngine;
using UnityEngine.UI;


public class DashboardMenu : MonoBehaviour
{
    DashboardButton current;

    public Transform dashboardContent;

    void Start()
    {
        // The first button found becomes current; it is marked selected, but no page is shown or
        // hidden here.
        current = GetComponentInChildren<DashboardButton>();

        current.IsSelected = true;
    }

    public void Selected(DashboardButton b)
    {
        current.IsSelected = false;
        dashboardContent.GetChild(current.transform.GetSiblingIndex()).gameObject.SetActive(false);


        current = b;
        current.IsSelected = true;
        dashboardContent.GetChild(current.transform.GetSiblingIndex()).gameObject.SetActive(true);
    }
}
