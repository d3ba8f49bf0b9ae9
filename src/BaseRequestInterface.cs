using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// A form sending one request: each dictionary maps a request field name to the control or fixed
/// value that fills it. Subclasses send the data in SubmitData and report through SuccessCallback
/// or FailureCallback.
/// </summary>
public abstract class BaseRequestInterface : SerializedMonoBehaviour
{
    public Dictionary<string, TMP_InputField> inputsKeys = new Dictionary<string, TMP_InputField>();
    public Dictionary<string, RadioButtonGroup> buttonGroupKeys = new Dictionary<string, RadioButtonGroup>();
    public Dictionary<string, ImageDisplayer> imageKeys = new Dictionary<string, ImageDisplayer>();
    public Dictionary<string, string> valueKeys = new Dictionary<string, string>();

    /// <summary>
    /// Run once the request succeeded; wired in the scene (closing a pop-up, showing a panel...).
    /// </summary>
    public UnityEvent success;

    /// <summary>
    /// Builds the request from the fixed values, then every input's text, every group's chosen
    /// value and every image the user changed, validates it and submits it.
    /// </summary>
    public void PrepareRequest()
    {
        JSONObject obj = JSONObject.Create();
        foreach (var pair in valueKeys)
        {
            obj.SetField(pair.Key, pair.Value);
        }
        foreach (var input in inputsKeys)
        {
            obj.SetField(input.Key, input.Value.text);
        }
        foreach (var group in buttonGroupKeys)
        {
            // A group with no button chosen leaves its field out.
            if (!string.IsNullOrEmpty(group.Value.GetValue()))
            {
                obj.SetField(group.Key, group.Value.GetValue());
            }
        }
        foreach (var image in imageKeys)
        {
            // Only a picture the user set is sent, resized and encoded as base64 PNG.
            if (image.Value.image.sprite != null && image.Value.IsDirty)
            {
                obj.SetField(image.Key, image.Value.GetResizedTexture().GetPictureAsJson());
            }
        }

        if (ValidateData(obj))
        {
            SubmitData(obj);
        }
    }

    protected virtual void SuccessCallback()
    {
        success?.Invoke();
    }

    protected void FailureCallback(RequestError error)
    {
        InterfaceManager.Instance.ShowError(error);
    }

    /// <summary>
    /// Returns false to stop the request; a check that fails shows its own error.
    /// </summary>
    protected virtual bool ValidateData(JSONObject data)
    {
        return true;
    }

    protected abstract void SubmitData(JSONObject data);
}
