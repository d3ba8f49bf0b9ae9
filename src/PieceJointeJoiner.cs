using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Susanin.FSE;

public class PieceJointeJoiner : MonoBehaviour
{
    [SerializeField]
    private TchatsManager manager;

    public FileSelector selector;

    public IEnumerator LoadImage(string path)
    {
         using (UnityWebRequest uwr = UnityWebRequest.Get("file://" + path))
        {
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log(uwr.error);
            }
            else
            {
                byte[] data = uwr.downloadHandler.data;
                Debug.Log("Loaded file from " + path);
                manager.AddPieceJointe(Path.GetFileName(path), data);
            }
        }
    }

    public void OnLoadClick()
    {
        // selector.result is used as the path, so it must hold the chosen file.
        StartCoroutine(LoadImage(selector.result));
    }
}
