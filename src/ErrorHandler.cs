/*
 * Forwards request errors and custom messages to the ErrorPanel it references.
 */
using UnityEngine;

public class ErrorHandler : MonoBehaviour
{
    public ErrorPanel errorPanel;

    public void DisplayError(RequestError err)
    {
        errorPanel.Display(err);
    }

    public void DisplayCustomError(string title, string errorCode, string detail)
    {
        errorPanel.DisplayCustom(title,errorCode,detail);
    }


}
