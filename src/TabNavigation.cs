/*
 * Moves UI focus when Tab is pressed: each frame it checks the key, starts from the currently
 * selected object (or, if enabled, the first registered Selectable) and selects one navigation
 * neighbour, trying down, then right, up and left.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabNavigation : MonoBehaviour
{
    /// <summary>
    /// When true and nothing is selected, Tab starts from the first entry of
    /// Selectable.allSelectables instead of doing nothing.
    /// </summary>
    public bool findFirstSelectable;

    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && EventSystem.current != null)
		{
            GameObject previous = EventSystem.current.currentSelectedGameObject;

            if (previous == null && findFirstSelectable)
            {
                // The count check avoids an index error when no Selectable is active; the
                // neighbour of that first entry is then selected, not the entry itself.
                Selectable first = Selectable.allSelectables.Count > 0 ? Selectable.allSelectables[0] : null;

                if (first != null)
                    previous = first.gameObject;
            }

            if (previous != null)
            {
                Selectable current = previous.GetComponent("Selectable") as Selectable;

                if (current != null)
                {
                    Selectable downSelectable = current.FindSelectableOnDown();
                    Selectable upSelectable = current.FindSelectableOnUp();
                    Selectable rightSelectable = current.FindSelectableOnRight();
                    Selectable leftSelectable = current.FindSelectableOnLeft();

                    // Only one neighbour is selected per press; if all four are null, focus stays
                    // where it is.
                    if (downSelectable != null)
                    {
                        downSelectable.Select();
                    }
                    else if (rightSelectable != null)
                    {
                        rightSelectable.Select();
                    }
                    else if (upSelectable != null)
                    {
                        upSelectable.Select();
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
