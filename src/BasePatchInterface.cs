/*
 * Base for edit forms that send only what changed. FeedDataFields copies the stored values in
 * valueKeys into text inputs, button groups and image displayers. PrepareRequest reads each key
 * back from the first matching control and adds it to a JSON object only when it differs from the
 * stored value. An empty object counts as success without a request; otherwise the data is
 * validated and submitted.
 */
using EasyMobile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class BasePatchInterface : BaseRequestInterface
{
    protected void FeedDataFields()
    {
        if (valueKeys == null)
        {
            // Only logs and carries on: every text input is then cleared, and groups and images
            // are left as they are.
            Debug.LogError("NO VALUE KEYS");
        }
        foreach (var input in inputsKeys)
        {
            if(valueKeys != null && valueKeys.ContainsKey(input.Key) && valueKeys[input.Key] != null)
            {
                inputsKeys[input.Key].text = valueKeys[input.Key];

                // Makes TextMeshPro rebuild the text mesh now rather than at the next update.
                inputsKeys[input.Key].textComponent.ForceMeshUpdate();
            }
            else
            {
                inputsKeys[input.Key].text = "";
            }
            
        }
        foreach (var group in buttonGroupKeys)
        {
            if (valueKeys != null && valueKeys.ContainsKey(group.Key) && valueKeys[group.Key] != null)
            {
                buttonGroupKeys[group.Key].SetValue(valueKeys[group.Key]);
            }
        }
        foreach (var image in imageKeys)
        {
            // An image is replaced only when the stored string decodes to a texture; otherwise the
            // displayer keeps what it shows.
            if (valueKeys != null && valueKeys.ContainsKey(image.Key) && valueKeys[image.Key] != null && !string.IsNullOrEmpty(valueKeys[image.Key]))
            {
                Texture2D tex = valueKeys[image.Key].GetJsonAsPicture();
                if (tex != null) { 
                    imageKeys[image.Key].Display(tex);
                }
            }
        }

    }

    public void PrepareRequest()
    {
        JSONObject obj = JSONObject.Create();
        // Only keys present in valueKeys are ever sent; controls without a stored key are ignored.
        foreach (var pair in valueKeys)
        {
            
            string inputText = "";
            if (inputsKeys.ContainsKey(pair.Key) &&  inputsKeys[pair.Key] != null)
            {
                inputText = inputsKeys[pair.Key].text;
            }
            else if (buttonGroupKeys.ContainsKey(pair.Key) && buttonGroupKeys[pair.Key] != null && !string.IsNullOrEmpty(buttonGroupKeys[pair.Key].GetValue()))
            {
                inputText = buttonGroupKeys[pair.Key].GetValue();
            }
            else if (imageKeys.ContainsKey(pair.Key) && imageKeys[pair.Key] != null && imageKeys[pair.Key].image.sprite != null && imageKeys[pair.Key].IsDirty)
            {
                inputText = imageKeys[pair.Key].GetResizedTexture().GetPictureAsJson();
            }
            else
            {
                inputText = pair.Value;
            }


            // A stored null and an empty input both mean no value.
            if ((inputText ?? "") != (pair.Value ?? ""))
            {
                obj.AddField(pair.Key, inputText);
            }

        }

        Debug.Log(obj.ToString(true));
        if(obj.IsNull)
        {
            SuccessCallback();
        }
        else
        {
            if (ValidateData(obj))
            {
                SubmitData(obj);
            }
        }
    }
}
