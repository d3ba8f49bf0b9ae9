/*
 * Opens the assigned panel as a screen and passes it the animal that the lister reports as
 * current.
 */
using UnityEngine;

public class LoadAnimalEdit : MonoBehaviour
{
    public AnimalsLister lister;
    public CustomPanel panel;

    public void RequestAnimalEdit()
    {
        InterfaceManager.Instance.ShowScreen(panel, lister.GetCurrentAnimal());
    }
}
