/*
 * Tracks one dashboard button's selected state, disabling it and showing an indicator while
 * selected, and reports clicks to the nearest parent DashboardMenu.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashboardButton : MonoBehaviour
{
    public GameObject isSelectedObject;

    private Button button;
    private DashboardMenu menu;

    private void Awake()
    {
        button = GetComponent<Button>();
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            button.interactable = !_isSelected;
            isSelectedObject.SetActive(_isSelected);
        }
    }

    public void Callback()
    {
        // The parent menu is looked up on the first click, then cached.
        if (menu == null)
            menu = GetComponentInParent<DashboardMenu>();
        menu.Selected(this);
    }
}
