/*
 * Loads the scene named in sceneName when Open is called, replacing the scenes that are currently
 * loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OpenScene : MonoBehaviour
{
    public string sceneName;

    public void Open()
    {
        SceneManager.LoadScene(sceneName);
    }
}
