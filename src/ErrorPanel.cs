/*
 * Turns failed request errors into user-facing messages. ParseCSVFile, run from the inspector
 * context menu, builds a table keyed by route prefix, each entry holding a general title and
 * detail messages keyed by "code : message" text. Display rebuilds the failed request's route,
 * strips ids and finds the first matching route key. It then picks a detail from the response's
 * errors object and hands title, status code and detail to DisplayCustom, which also serves direct
 * custom errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// One route's messages: generalError is the title, and errors maps detail keys from the CSV to
/// detail text.
/// </summary>
[Serializable]
public class ErrorsRoute
{
    public string generalError;
    public Dictionary<string, string> errors;
}


public class ErrorPanel : SerializedMonoBehaviour
{
    public TMP_Text errorCodeTextObject;
    public TMP_Text[] errorTitlesTextObjects;
    public TMP_Text errorMessageTextObject;

    public Dictionary<string, ErrorsRoute> errors = new Dictionary<string, ErrorsRoute>();

    public TextAsset errorsCSVfile;

    [ContextMenu("Parse csv")]
    void ParseCSVFile()
    {
        errors = new Dictionary<string, ErrorsRoute>();

        // Each line either starts a route (first field not starting with "4") or adds a detail to
        // the route above. Splitting at the first comma only keeps commas inside messages.
        string[] lines = errorsCSVfile.text.Split('\n');
        string[][] codesSplit = new string[lines.Length][];

        ErrorsRoute currentRoute = null;
        for (int i = 0; i < lines.Length; i++)
        {
            codesSplit[i] = lines[i].Split(new Char[] { ',' }, 2);

            Debug.Log(codesSplit[i].Length);
            // A line without a comma, such as a trailing empty line, holds no message.
            if (codesSplit[i].Length < 2)
                continue;

            // Detail lines need a route line before them, since currentRoute starts null.
            if (codesSplit[i][0].StartsWith("4"))
            {
                currentRoute.errors[codesSplit[i][0]] = codesSplit[i][1];
            }
            else
            {
                var route = new ErrorsRoute();
                route.errors = new Dictionary<string, string>();
                route.generalError = codesSplit[i][1];
                // Route keys are trimmed; detail keys are stored as written.
                errors[codesSplit[i][0].Trim()] = route;
                currentRoute = route;
            }
        }

    }

    public void DisplayCustom(string title, string errorCode, string detail)
    {
        gameObject.SetActive(true);
        
        foreach (TMP_Text txt in errorTitlesTextObjects)
        {
            txt.text = title;
        }
        
        errorCodeTextObject.text = errorCode;
        // An empty detail hides the message line rather than showing blank text.
        if(string.IsNullOrEmpty(detail))
        {
            errorMessageTextObject.transform.gameObject.SetActive(false);
        }
        else
        {
            errorMessageTextObject.transform.gameObject.SetActive(true);
            errorMessageTextObject.text = detail;
        }
    }
    
    public void Display(RequestError err)
    {
        gameObject.SetActive(true); 

        // The route is the HTTP method text followed by the path after domainURL.
        var route = err.helper.Method + err.helper.Uri.Substring(RequestsManager.domainURL.Length);
        Debug.Log(route);

        var title = "Un problème est survenu";
        var errorCode = err.err.StatusCode.ToString();
        var detail = "";

        // Greedy match: it removes everything from the first digit to the last slash, so
        // /clinics/12/vets becomes /clinics/vets. A trailing id with no slash after it stays.
        string pattern = @"([0-9].*\/)";
        route = Regex.Replace(route, pattern, "");

        // Takes the first key in dictionary enumeration order that is a prefix of the route. With
        // overlapping prefixes, which one wins depends on that order.
        var routeKey = errors.Keys.ToList().Find(x => route.StartsWith(x));
        if( routeKey != null)
        {
            var routeErrors = errors[routeKey];
            // A body that is not JSON or has no errors object gives no detail.
            if (!string.IsNullOrEmpty(err.err.Response) && new JSONObject(err.err.Response)["errors"] != null)
            {
                JSONObject obj = new JSONObject(err.err.Response)["errors"];
                // The key is built as the code, " : " and the message with quotes removed, to
                // match CSV detail keys exactly.
                string errorString = obj["code"].ToString()+ " : " + obj["message"].ToString().Replace("\"", "");
                Debug.Log(errorString);

                if (routeErrors.errors.ContainsKey(errorString))
                {
                    detail = routeErrors.errors[errorString];
                }
                else
                {
                    // Fallback: the first detail key that starts with the code alone.
                    var detailKey = routeErrors.errors.Keys.ToList().Find(x => x.StartsWith(obj["code"].ToString()));
                    if (detailKey != null)
                    {
                        detail = routeErrors.errors[detailKey];
                    }
                }
            }
            // The default title stays when the route's general message is empty.
            if (!string.IsNullOrEmpty(routeErrors.generalError))
            {
                title = routeErrors.generalError;
            }
            
        }
        // Texts are updated even without a response body, so no earlier error's texts stay.
        DisplayCustom(title, errorCode, detail);

    }
}
