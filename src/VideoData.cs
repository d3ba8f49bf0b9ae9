/*
 * Serializable description of one clip: its thumbnail, its title, the relative path that
 * VideoLibraryBase appends to its base URL, and the species it is listed under.
 */
using UnityEngine;

[System.Serializable]   
public class VideoData
{
    [SerializeField] public Texture2D thumbnail;
    [SerializeField] public string title;
    [SerializeField] public string clipPath;
    [SerializeField] public Animal.SPECIES species;
}
