/*
 * Unity component whose Start and Update methods are empty, so it does no work.
 */
using UnityEngine;
using UnityEngine.UI;

using Susanin.FSE;

public class FolderPathDisplayer : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
