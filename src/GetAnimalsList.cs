/*
 * Fills a TMP_Dropdown with one label per Animal.SPECIES value and converts between species codes
 * and the selected label.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class GetAnimalsList : MonoBehaviour
{
    TMP_Dropdown dropdown;
    void Awake()
    {
        dropdown = GetComponent<TMP_Dropdown>();
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach (Animal.SPECIES species in Enum.GetValues(typeof(Animal.SPECIES))) {
            options.Add(new TMP_Dropdown.OptionData(Animal.GetSpeciesLabel(species)));
        }
        dropdown.options = options;
    }

    public string GetCurrentOption() {
        return dropdown.options[dropdown.value].text;
    }

    public void SetOption(string speciesCode) {
        // Parsing ignores case, and an unknown code leaves the selection unchanged. FindIndex
        // gives -1 if no option text matches the label.
        if (Enum.TryParse(speciesCode, true, out Animal.SPECIES species))
        {
            dropdown.value = dropdown.options.FindIndex(x => x.text == Animal.GetSpeciesLabel(species));
        }
    }
}
