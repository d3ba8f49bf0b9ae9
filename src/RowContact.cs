/*
 * Fills one contact row with an owner's name, phone and animal, and reports clicks on it through
 * the callback given to FeedContact. The name label's color, read in FeedContact, becomes the
 * highlight color that SelectedFeedback swaps with white.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class RowContact : MonoBehaviour
{
    public TMP_Text nomTextObject;
    public TMP_Text telTextObject;
    public TMP_Text animalTextObject;

    public Image animalLogo;

    private Action<RowContact> callback;

    public Animal animal;
    public Client owner;

    private Image image;

    private Color color;

    public void FeedContact(Animal a, Client c, Action<RowContact> _callback)
    {
        // Read before any selection changes it; calling FeedContact on a selected row would
        // capture white instead.
        color = nomTextObject.color;

        animal = a;
        owner = c;

        image = GetComponent<Image>();

        callback = _callback;

        nomTextObject.text = c.GetFormattedName(true);
        telTextObject.text = c.phone;
        animalTextObject.text = a.name;

        Texture2D texture = AnimalPicturesManager.GetDefaultIcon(a.species);
        animalLogo.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        animalLogo.SetNativeSize();
    }

    public void OnSelected()
    {
        callback?.Invoke(this);
    }

    public void SelectedFeedback(bool selected)
    {
        // FeedContact must run first, since it sets image and color.
        image.color = selected ? color : Color.white;
        animalLogo.color = selected ? Color.white : color;
        nomTextObject.color = selected ? Color.white : color;
        telTextObject.color = selected ? Color.white : color;
        animalTextObject.color = selected ? Color.white : color;
    }
}
