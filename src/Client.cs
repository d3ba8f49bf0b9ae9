using System;
using System.Collections.Generic;

/// <summary>
/// An owner from the clinic's client list, with the animals the clinic follows.
/// </summary>
[Serializable]
public class Client : Owner
{
    public List<Animal> animals = new List<Animal>();

    /// <summary>
    /// "animals" may be an array or an object keyed by id; each entry becomes an Animal.
    /// </summary>
    public static Client FromJSONObject(JSONObject json)
    {
        Client client = new Client();
        client.FeedFields(json);
        json.GetField("animals", animalsField =>
        {
            foreach (JSONObject animal in animalsField.list)
            {
                client.animals.Add(Animal.FromJSONObject(animal));
            }
        }, JSONUtilities.FailedOptionalField);
        return client;
    }
}
