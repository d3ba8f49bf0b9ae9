/*
 * Opens panelPrefab through InterfaceManager.ShowScreen on click, passing payload and isReturn,
 * unless bypass is set or no prefab is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomButton : MonoBehaviour, IPointerClickHandler
{
    public CustomPanel panelPrefab;
    public bool isReturn;
    public bool noTransition;
    public bool bypass;

    /// <summary>
    /// Null unless a subclass sets it before LoadScreen.
    /// </summary>
    protected object payload;

    public virtual void LoadScreen()
    {
        Debug.Log(panelPrefab.name);
        // noTransition gives a 0 second transition instead of 0.5.
        if (noTransition)
        {
            InterfaceManager.Instance.ShowScreen(panelPrefab, payload, isReturn, 0f);
        } else
        {
            InterfaceManager.Instance.ShowScreen(panelPrefab, payload, isReturn, 0.5f);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!bypass && panelPrefab != null)
        {
            LoadScreen();
        }
    }

    void Update()
    {

    }
}
