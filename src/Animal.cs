/*
 * Holds one animal's record and converts it between server JSON, French display labels and a flat
 * string dictionary. FromJSONObject fills each field through JSONObject.GetField callbacks. It
 * then either decodes an embedded photo string into photoTexture or asks AnimalPicturesManager for
 * the picture by id, firing doneLoadingPhoto when that arrives. The two species methods map
 * between SPECIES and French labels, and GetDictionary flattens the record into strings, splitting
 * weight into kilos and grams.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fields are public and set by FromJSONObject; anything it does not set keeps its default, such as
/// null strings, id 0 and DateTime.MinValue for birthDate.
/// </summary>
[Serializable]
public class Animal
{
    public int id;
    public string name;
    public float weight;
    public string breed;
    public string coatColour;
    public SPECIES species;
    /// <summary>
    /// Kept as text; CreateConsultation shows "1" as sterilized and any other value as not.
    /// </summary>
    public string isSterilized;
    public string photo;
    public string sex;
    public DateTime birthDate;
    public Texture2D photoTexture;

    /// <summary>
    /// Called once when AnimalPicturesManager delivers a non-null texture, then cleared; it is not
    /// called when the texture comes from the JSON photo field.
    /// </summary>
    public System.Action doneLoadingPhoto;

    /// <summary>
    /// Member order sets the underlying values, so CAT is the default value 0.
    /// </summary>
    public enum SPECIES
    {
        CAT,
        DOG,
        HORSE,
        GOAT,
        FERRET,
        HAMSTER,
        RABBIT,
        SHEEP,
        BIRD,
        CHICKEN,
        RAT,
        SNAKE,
        MOUSE,
        TURTLE,
        COW
    }


    /// <summary>
    /// Inverse of GetSpeciesLabel: "Chien" gives "DOG". Matching is exact and case-sensitive.
    /// </summary>
    public static string GetSpeciesCodeFromLabel(string label)
    {
        switch (label)
        {
            case "Chat":
                return SPECIES.CAT.ToString();
            case "Chien":
                return SPECIES.DOG.ToString();
            case "Cheval":
                return SPECIES.HORSE.ToString();
            case "Chèvre":
                return SPECIES.GOAT.ToString();
            case "Furet":
                return SPECIES.FERRET.ToString();
            case "Hamster":
                return SPECIES.HAMSTER.ToString();
            case "Lapin":
                return SPECIES.RABBIT.ToString();
            case "Mouton":
                return SPECIES.SHEEP.ToString();
            case "Oiseau":
                return SPECIES.BIRD.ToString();
            case "Poule":
                return SPECIES.CHICKEN.ToString();
            case "Rat":
                return SPECIES.RAT.ToString();
            case "Serpent":
                return SPECIES.SNAKE.ToString();
            case "Souris":
                return SPECIES.MOUSE.ToString();
            case "Tortue":
                return SPECIES.TURTLE.ToString();
            case "Vache":
                return SPECIES.COW.ToString();
            // Unknown labels, including null, yield "Autre", which is not a SPECIES name.
            default:
                return "Autre";
        }

    }

    public static string GetSpeciesLabel(SPECIES species)
    {
        switch (species)
        {
            case SPECIES.CAT:
                return "Chat";
            case SPECIES.DOG:
                return "Chien";
            case SPECIES.HORSE:
                return "Cheval";
            case SPECIES.GOAT:
                return "Chèvre";
            case SPECIES.FERRET:
                return "Furet";
            case SPECIES.HAMSTER:
                return "Hamster";
            case SPECIES.RABBIT:
                return "Lapin";
            case SPECIES.SHEEP:
                return "Mouton";
            case SPECIES.BIRD:
                return "Oiseau";
            case SPECIES.CHICKEN:
                return "Poule";
            case SPECIES.RAT:
                return "Rat";
            case SPECIES.SNAKE:
                return "Serpent";
            case SPECIES.MOUSE:
                return "Souris";
            case SPECIES.TURTLE:
                return "Tortue";
            case SPECIES.COW:
                return "Vache";
            default:
                return "Autre";
        }
    }

    /// <summary>
    /// name and id report through JSONUtilities.FailedGetField when absent, all other fields
    /// through JSONUtilities.FailedOptionalField, and a field whose callback never runs keeps its
    /// default.
    /// </summary>
    public static Animal FromJSONObject(JSONObject j)
    {
        Animal animal = new Animal();

        j.GetField("name", (JSONObject name) =>
        {
            animal.name = JSONUtilities.GetCleanString(name);
        }, JSONUtilities.FailedGetField);
        // Parsed from the raw JSON text rather than the cleaned string; it is read before the
        // picture request at the end, which uses animal.id.
        j.GetField("id", (JSONObject id) =>
        {
            animal.id = int.Parse(id.ToString());
        }, JSONUtilities.FailedGetField);
        j.GetField("weight", (JSONObject weight) =>
        {
            // Parsed with the invariant culture, as the JSON number's "." separator needs.
            animal.weight = float.Parse(JSONUtilities.GetCleanString(weight), System.Globalization.CultureInfo.InvariantCulture);

        }, JSONUtilities.FailedOptionalField);
        j.GetField("breed", (JSONObject breed) =>
        {
            animal.breed = JSONUtilities.GetCleanString(breed);
        }, JSONUtilities.FailedOptionalField);
        j.GetField("coatColour", (JSONObject coatColour) =>
        {
            animal.coatColour = JSONUtilities.GetCleanString(coatColour);
        }, JSONUtilities.FailedOptionalField);
        j.GetField("species", (JSONObject species) =>
        {
            // Case-insensitive, so "dog" gives DOG; an unrecognised value makes TryParse write the
            // default, CAT.
            Enum.TryParse<SPECIES>(JSONUtilities.GetCleanString(species), true, out animal.species);
        }, JSONUtilities.FailedOptionalField);
        j.GetField("isSterilized", (JSONObject isSterilized) =>
        {
            animal.isSterilized = JSONUtilities.GetCleanString(isSterilized);

        }, JSONUtilities.FailedOptionalField);
        j.GetField("sex", (JSONObject sex) =>
        {
            animal.sex = JSONUtilities.GetCleanString(sex);
        }, JSONUtilities.FailedOptionalField);
        // A flat birthDate string is read first; otherwise a birtDate object with a nested date
        // field is used.
        if (j.HasField("birthDate"))
        {
            j.GetField("birthDate", (JSONObject birthDate) =>
            {
                Debug.Log(birthDate.ToString());
                Debug.Log(JSONUtilities.GetCleanString(birthDate));
                animal.birthDate = DateTime.Parse(JSONUtilities.GetCleanString(birthDate));
                Debug.Log(animal.birthDate);
            }, JSONUtilities.FailedOptionalField);
        } else
        {
            j.GetField("birtDate", (JSONObject birthDate) =>
            {
                birthDate.GetField("date", (JSONObject date) =>
                {
                    Debug.Log(date.ToString());
                    Debug.Log(JSONUtilities.GetCleanString(date));
                    animal.birthDate = DateTime.Parse(JSONUtilities.GetCleanString(date));
                    Debug.Log(animal.birthDate);
                }, JSONUtilities.FailedOptionalField);
            }, JSONUtilities.FailedOptionalField);
        }
        // With a photo field the texture is set here from it; an empty value leaves photoTexture
        // null and requests nothing.
        if (j.HasField("photo"))
        {
            j.GetField("photo", (JSONObject photo) =>
            {

                animal.photo = JSONUtilities.GetCleanString(photo);
            }, JSONUtilities.FailedOptionalField);
            if (!string.IsNullOrEmpty(animal.photo))
            {
                animal.photoTexture = JSONUtilities.GetJsonAsPicture(animal.photo);
            }
        } else
        {
            // Without a photo field the picture is fetched by id, and the result is stored even
            // when null.
            AnimalPicturesManager.Instance.RequestAnimalPicture(animal.id, (Texture2D t) => {
                animal.photoTexture = t;
                // A null texture leaves doneLoadingPhoto attached and uncalled.
                if(t != null)
                {
                    animal.doneLoadingPhoto?.Invoke();
                    animal.doneLoadingPhoto = null;
                }
            }, false);
        }

        return animal;
    }

    /// <summary>
    /// True only for SPECIES.DOG, whose lower-cased name is "dog".
    /// </summary>
    public bool IsDog()
    {
        return species.ToString().ToLower() == "dog";
    }

    public Dictionary<string, string> GetDictionary()
    {
        // Weight is split into whole kilos and rounded grams: 4.25 gives kilos "4" and grammes
        // "250". Month and year come from birthDate, so an unset date gives "1" and "1"; string
        // fields pass through, nulls included.
        return new Dictionary<string, string>()
        {
            ["name"] = name,
            ["id"] = id.ToString(),
            ["kilos"] = ((int)Mathf.Floor(weight)).ToString(),
            ["grammes"] = ((int)Mathf.Round((weight - Mathf.Floor(weight)) * 1000f)).ToString(),
            ["breed"] = breed,
            ["coatColour"] = coatColour,
            ["species"] = species.ToString(),
            ["isSterilized"] = isSterilized,
            ["sex"] = sex,
            ["mois"] = birthDate.Month.ToString(),
            ["annee"] = birthDate.Year.ToString(),
            ["photo"] = photo
        };

        

    }
}
