using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Moves the UI selection on Tab by following each Selectable's navigation links.
/// </summary>
public class TabNavigation : MonoBehaviour
{
    public bool findFirstSelectable;

    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && EventSystem.current != null)
		{
            GameObject previous = EventSystem.current.currentSelectedGameObject;

            // With nothing selected, Tab falls back to the first registered Selectable only when
            // findFirstSelectable is set; otherwise it does nothing.
            if (previous == null && findFirstSelectable)
            {
                Selectable first = Selectable.allSelectables.Count > 0 ? Selectable.allSelectables[0] : null;

                if (first != null)
                    previous = first.gameObject;
            }

            if (previous != null)
            {
                Selectable next = previous.GetComponent("Selectable") as Selectable;

                if (next != null)
                {
                    Selectable nextSelectable = next.FindSelectableOnDown();
                    Selectable previousSelectable = next.FindSelectableOnUp();
                    Selectable rightSelectable = next.FindSelectableOnRight();
                    Selectable leftSelectable = next.FindSelectableOnLeft();

                    // The order of preference is down, then right, then up, then left. If none
                    // exists, the selection stays where it is.
                    if (nextSelectable != null)
                    {
                        nextSelectable.Select();
                    }
                    else if (rightSelectable != null)
                    {
                        rightSelectable.Select();
                    }
                    else if (previousSelectable != null)
                    {
                        previousSelectable.Select();
                    }
                    else if (leftSelectable != null)
                    {
                        leftSelectable.Select();
                    }
                }
            }
        }
    }
}
