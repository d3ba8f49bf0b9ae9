/*
 * Rebuilds its children on Awake as one AnimalIcon per animal of the current owner, and keeps a
 * single selection. A lone animal is selected at once; otherwise all icons start unselected.
 * Select dims the previous icon, highlights the new one and fires selectCallback. GetCurrentAnimal
 * returns null until something is selected.
 */
using Paroxe.SuperCalendar;
using TMPro;
using UnityEngine;

public class AnimalsLister : MonoBehaviour
{
    public AnimalIcon prefab;
    AnimalIcon currentlySelected;
    public UnityEngine.Events.UnityEvent selectCallback;

    void Awake(){
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        var list = OwnerManager.Instance.GetAnimals();
        foreach (Animal animal in list)
        {
            AnimalIcon ai = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
            ai.Init(animal, Select);
            if (list.Count == 1)
            {
                Select(ai);
            }
            else
            {
                ai.SelectedFeedback(false);
            }
            
        }
    }

    public void Select(IIcon i)
    {
        currentlySelected?.SelectedFeedback(false);
        currentlySelected = (i as AnimalIcon);
        currentlySelected.SelectedFeedback(true);
        selectCallback?.Invoke();
    }

    public Animal GetCurrentAnimal()
    {
        if (!currentlySelected)
        {
            return null;
        }
        else
        {
            return currentlySelected.animalData;
        }
    }
}
