/*
 * Asset holding the list of VideoData. VideoLibraryBase filters it by species, and VideoLibrary
 * sends positions in this list as video indices.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VideoDataLibrary", menuName = "QuariTia2019/VideoDataLibrary", order = 0)]
public class VideoDataLibrary : ScriptableObject
{
    [SerializeField] public List<VideoData> library;
}
