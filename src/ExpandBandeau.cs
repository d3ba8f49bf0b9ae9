/*
 * Clicking toggles a banner between expanded and collapsed by switching the details and the
 * collapse and expand icons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExpandBandeau : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject details;
    [SerializeField] private GameObject collapse;
    [SerializeField] private GameObject expand;
    
    /// <summary>
    /// Starts false, so the first click collapses, whatever the scene's initial visibility.
    /// </summary>
    private bool collapsed;

    public void OnPointerClick(PointerEventData eventData)
    {
        collapsed = !collapsed;

        details.SetActive(!collapsed);
        collapse.SetActive(!collapsed);
        expand.SetActive(collapsed);
    }
}
