/*
 * Caches textures: default pictures, icons and the default vet image loaded lazily from Resources,
 * and animal photos downloaded by id. RequestAnimalPicture serves a cached photo at once, or
 * starts one download per id and queues every caller's callback until it ends. Downloaded photos
 * are also written as PNG files under the persistent data path. The singleton creates its own
 * GameObject on first access.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
public class AnimalPicturesManager : MonoBehaviour
{
    private static AnimalPicturesManager _instance;
    private static Dictionary<Animal.SPECIES, Texture2D> defaultPictures;
    private static Dictionary<Animal.SPECIES, Texture2D> defaultIcons;

    private static Texture2D _defaultVeto;

    /// <summary>
    /// Maps an animal id to its downloaded texture; a null value means a download is in progress.
    /// </summary>
    Dictionary<int, Texture2D> _picturesDictionary;
    /// <summary>
    /// Pending callbacks per animal id, combined into one multicast delegate.
    /// </summary>
    Dictionary<int, Action<Texture2D> > _callbackLoadedDict;
    /// <summary>
    /// The resource name is the lower-cased species plus "_icon". A missing asset caches null for
    /// that species, so it is not looked up again.
    /// </summary>
    public static Texture2D GetDefaultIcon(Animal.SPECIES species)
    {
        if (defaultIcons == null)
        {
            defaultIcons = new Dictionary<Animal.SPECIES, Texture2D>();
        }
        if (!defaultIcons.ContainsKey(species))
        {
            defaultIcons[species] = Resources.Load<Texture2D>(species.ToString().ToLower()+"_icon");
        }

        return defaultIcons[species];
    }
    /// <summary>
    /// Same caching as GetDefaultIcon, with the lower-cased species name alone as the resource
    /// name.
    /// </summary>
    public static Texture2D GetDefaultPicture(Animal.SPECIES species)
    {
        if (defaultPictures == null)
        {
            defaultPictures = new Dictionary<Animal.SPECIES, Texture2D>();
        }
        if (!defaultPictures.ContainsKey(species))
        {
            defaultPictures[species] = Resources.Load<Texture2D>(species.ToString().ToLower());
        }

        return defaultPictures[species];
    }

    public static Texture2D DefaultVeto
    {
        get
        {
            if (_defaultVeto == null)
            {
                _defaultVeto = Resources.Load<Texture2D>("defaultVeto");
            }
            return _defaultVeto;
        }
    }

    
    public static AnimalPicturesManager Instance
    {
        get
        {

            if (_instance == null)
            {
                // Creating the GameObject with the component type attaches it, so GetComponent
                // finds it.
                GameObject go = new GameObject("AnimalPicturesManager", typeof(AnimalPicturesManager));
                _instance = go.GetComponent<AnimalPicturesManager>();
            }


            return _instance;
        }
    }

    Dictionary<int, Texture2D> PicturesDictionary
    {
        get
        {
            if (_picturesDictionary == null)
            {
                _picturesDictionary = new Dictionary<int, Texture2D>();
            }
            return _picturesDictionary;
        }
    }

    Dictionary<int, Action<Texture2D>> CallbackLoadedDict
    {
        get
        {
            if (_callbackLoadedDict == null)
            {
                _callbackLoadedDict = new Dictionary<int, Action<Texture2D>>();
            }
            return _callbackLoadedDict;
        }
    }


    /// <summary>
    /// Calls back with the texture decoded from the response's data.photo string, or with null when
    /// that photo is null or empty or the request fails.
    /// </summary>
    void LoadAnimalPicture(int id, Action<Texture2D> callback)
    {
        OwnerRequests.GetAnimalPicture(id, (JSONObject x)=> {
            x.GetField("data", (JSONObject data) => {
                data.GetField("photo", (JSONObject photo) =>
                {
                    if (photo.IsNull || String.IsNullOrEmpty(photo.GetCleanString()))
                    {
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(photo.GetCleanString().GetJsonAsPicture());
                    }


                    
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
            
        }, (RequestError error) =>
        {
            callback.Invoke(null);
        });
    }
    

    public void RequestAnimalPicture(int id, Action<Texture2D> callback, bool force = false)
    {
        
        // Example: id 12 is saved as <persistentDataPath>/12.png; this class only writes the file
        // and never reads it.
        string filePath = string.Format("{0}/{1}.png", Application.persistentDataPath, id);
        if (!force)
        {
            if (!PicturesDictionary.ContainsKey(id))
            {
                // A null entry marks the id as downloading; the callback slot starts at null, so
                // this caller's callback is the first in the multicast.
                PicturesDictionary[id] = null;
                CallbackLoadedDict[id] = null;
                CallbackLoadedDict[id] += callback;


                LoadAnimalPicture(id, (tex) =>
                {
                    if (tex != null)
                    {
                        PicturesDictionary[id] = tex;
                        File.WriteAllBytes(filePath, tex.EncodeToPNG());
                    }
                    else
                    {
                        // A failed download is forgotten, so the next request downloads again.
                        PicturesDictionary.Remove(id);
                    }
                    // Every queued callback receives the same texture, or null, and the list is
                    // cleared afterwards.
                    CallbackLoadedDict[id]?.Invoke(tex);
                    CallbackLoadedDict[id] = null;
                });

            }
            else
            {
                // A null entry means the download is still running: the callback waits for it.
                if (PicturesDictionary[id] == null)
                {
                    if (CallbackLoadedDict.ContainsKey(id))
                    {
                        CallbackLoadedDict[id] += callback;
                    }
                    else
                    {
                        Debug.LogError("SHOULD EXIST");
                    }
                }
                else
                {
                    if (PicturesDictionary.ContainsKey(id))
                    {
                        callback.Invoke(PicturesDictionary[id]);
                    }
                }
                
            }
        }
        else
        {

            // Forced loads bypass the queue. They always download, overwrite the cache and the
            // file on success, and call back only this caller. A failed download leaves any
            // existing entry untouched.
            LoadAnimalPicture(id, (tex) =>
            {
                if (tex != null)
                {
                    PicturesDictionary[id] = tex;
                    File.WriteAllBytes(filePath, tex.EncodeToPNG());
                }
                callback.Invoke(tex);
            });
        }

    }

}
