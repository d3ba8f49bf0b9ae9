using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

public static class JSONUtilities
{
    public static string EncodeNonAsciiCharacters(string value)
    {
        StringBuilder sb = new StringBuilder();

        foreach (char c in value)
        {
            if (c > 127)
            {
                // This character is too big for ASCII
                sb.Append("\\u" + ((int)c).ToString("x4"));
            }
            else
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    public static string DecodeEncodedNonAsciiCharacters(string value)
    {
        // Exactly four hex digits are taken per escape, so the two escapes of a surrogate pair
        // rejoin into one character.
        return Regex.Replace(value,
            @"\\u(?<Value>[a-fA-F0-9]{4})",
            m =>
            {
                return ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
            });
    }

    public static string GetCleanString(this JSONObject obj)
    {
        // A JSON null gives a null reference, not the text "null".
        if (obj == null || obj.IsNull)
        {
            return null;
        }
        if (obj.type == JSONObject.Type.STRING)
        {
            // A string is read as JSON, so its escaped quotes and backslashes come back as they
            // were sent; dates stay as written.
            return DecodeEncodedNonAsciiCharacters(JsonConvert.DeserializeObject<string>(obj.ToString(),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
        }
        // Other values lose their quotes before escapes are decoded.
        return DecodeEncodedNonAsciiCharacters(obj.ToString().Replace("\"", ""));
    }

    public static void AddToDictionary(Dictionary<string, string> dic, JSONObject obj, string key)
    {
        // On success, any existing entry for key is overwritten.
        obj.GetField(key, (value) => { dic[key] = GetCleanString(value); }, FailedGetField);
    }

    public static void FailedGetField(string name)
    {
        Debug.LogError(name + " not found!");
    }
    public static void FailedOptionalField(string name)
    {
        Debug.LogWarning("Optionnal field " + name + " not found! - Might be normal");
    }

    public static Texture2D GetJsonAsPicture(this string picture)
    {
        if (!string.IsNullOrEmpty(picture))
        {
            // The 64x64 size does not last: LoadImage resizes the texture to match the decoded
            // image.
            Texture2D loadedTex = new Texture2D(64, 64);
            // IL2CPP apparently doesn't like the \n which is used in PHP's version
            string cleanJson = picture.Replace("\\", "");
            // Base64 text that is not valid makes FromBase64String throw a FormatException.
            byte[] pngBytes = System.Convert.FromBase64String(cleanJson);
            ImageConversion.LoadImage(loadedTex, pngBytes);
            return loadedTex;
        }
        return null;
    }
    public static string GetPictureAsJson(this Texture2D tex)
    {
        return Convert.ToBase64String(ImageConversion.EncodeToPNG(tex));
    }

    public static string CleanEscapeEverything(string baseString)
    {
        string newString = baseString.Trim();
        newString = newString.Replace($"{'\0'}", ""); //null
        newString = newString.Replace($"{'\x01'}", ""); //start of header
        newString = newString.Replace($"{'\x02'}", ""); //start of text
        newString = newString.Replace($"{'\x03'}", ""); //end of text
        newString = newString.Replace($"{'\x04'}", ""); //end of transmit
        newString = newString.Replace($"{'\x05'}", ""); //enquiry
        newString = newString.Replace($"{'\x06'}", ""); //acknowledge
        newString = newString.Replace($"{'\a'}", "");   //bell
        newString = newString.Replace($"{'\b'}", "");   //backspace
        newString = newString.Replace($"{'\t'}", "");   //horizontal entab
        newString = newString.Replace($"{'\v'}", "");   //vertical entab
        // Backslashes are doubled before the newline and quote steps, so the backslashes those
        // steps add stay single. For example, a"b\c becomes a\"b\\c.
        newString = newString.Replace(@"\", @"\\");
        newString = newString.Replace("\r", "");
        newString = newString.Replace("\t", "");
        // Carriage returns were dropped first, so both \r\n and \n end up as the four characters
        // \r\n.
        newString = newString.Replace("\n", "\\r\\n");
        newString = newString.Replace("\"", "\\\"");
        return newString;
    }

}
