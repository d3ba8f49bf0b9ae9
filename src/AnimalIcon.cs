/*
 * Displays one animal in a selectable list. Init shows the name and photo, using the species
 * default picture when no photo is loaded yet and swapping in the real one when the animal's
 * doneLoadingPhoto event fires. Selection is reported to the lister callback, which calls
 * SelectedFeedback to show the marker and set the image fully opaque or half transparent.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class AnimalIcon : MonoBehaviour, IIcon
{

    public Animal animalData;
    public TMP_Text name;
    public GameObject selectObject;
    public ImageDisplayer displayer;
    System.Action<AnimalIcon> lister;

    public void Init(Animal data, System.Action<AnimalIcon> _lister)
    {
        animalData = data;
        if (name != null)
        {
            name.text = data.name;
        }

        lister = _lister;


        if (data.photoTexture == null)
        {
            displayer.Display(AnimalPicturesManager.GetDefaultPicture(data.species));
            data.doneLoadingPhoto += () =>
            {
                displayer.Display(data.photoTexture);
            };
        }
        else
        {
            displayer.Display(data.photoTexture);
        }
    }


    public void OnSelected()
    {
        lister?.Invoke(this);
    }

    public void SelectedFeedback(bool selected)
    {
        Color newColor = displayer.image.color;
        newColor.a = (!selected ? 0.5f : 1);

        displayer.image.color = newColor;
        selectObject.SetActive(selected);
    }
}
