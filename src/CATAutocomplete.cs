/*
 * Chooses the dog or cat word list from the current call's animal before the base Awake runs.
 */
using UnityEngine;

public class CATAutocomplete : Autocomplete
{
    public TextAsset chatTextAsset;
    public TextAsset chienTextAsset;


    protected override void Awake()
    {
        textAsset = FindObjectOfType<CallManager>().consultation.animal.IsDog() ? chienTextAsset : chatTextAsset;
        base.Awake();
    }

}
