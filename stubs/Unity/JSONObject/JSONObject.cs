// Stand-in for the global JSONObject class of Unity's "JSON Object" asset, parsing with Newtonsoft.Json.
// As in the asset, a string value keeps its JSON-escaped form and prints it between quotes, so text
// the code has already escaped (JSONUtilities.CleanEscapeEverything, literal "\r\n") is sent as it is;
// characters that would break the JSON (a bare quote, a control character, a lone backslash) are escaped
// when the value is added. Create() and new JSONObject() are NULL until a field is added (then OBJECT)
// or an element is added (then ARRAY).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public delegate void GetFieldResponse(JSONObject obj);
    public delegate void FieldNotFound(string name);

    public Type type = Type.NULL;
    /// <summary>Values of an OBJECT (in field order) or elements of an ARRAY.</summary>
    public List<JSONObject> list = new List<JSONObject>();
    /// <summary>Field names of an OBJECT (null for an ARRAY or a value).</summary>
    public List<string> keys = new List<string>();
    string str;
    double n;
    long i;
    bool useInt;
    bool b;

    public bool IsNull => type == Type.NULL;
    /// <summary>Number of fields or elements (0 for NULL, -1 for a plain value).</summary>
    public int Count => list?.Count ?? -1;

    public JSONObject() { }

    public JSONObject(Type t) { SetKind(t); }

    /// <summary>Parses JSON text; empty or malformed text gives a NULL object.</summary>
    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return;
        try
        {
            using var reader = new JsonTextReader(new StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double
            };
            if (reader.Read()) Read(reader, this);
        }
        catch (JsonException e)
        {
            Debug.LogWarning("JSONObject: improper JSON formatting (" + e.Message + ")");
            list = null;
            keys = null;
            SetKind(Type.NULL);
        }
    }

    public static JSONObject Create() => new JSONObject();
    public static JSONObject Create(string json) => new JSONObject(json);

    static JSONObject StringValue(string value) => new JSONObject(Type.STRING) { str = Sanitize(value ?? "") };
    static JSONObject Number(long value) => new JSONObject(Type.NUMBER) { i = value, n = value, useInt = true };
    static JSONObject Number(float value) =>
        new JSONObject(Type.NUMBER) { n = double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) };
    static JSONObject Bool(bool value) => new JSONObject(Type.BOOL) { b = value };

    static void Read(JsonTextReader reader, JSONObject into)
    {
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                into.SetKind(Type.OBJECT);
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    string name = (string)reader.Value;
                    reader.Read();
                    var value = new JSONObject();
                    Read(reader, value);
                    into.keys.Add(name);
                    into.list.Add(value);
                }
                break;
            case JsonToken.StartArray:
                into.SetKind(Type.ARRAY);
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    var value = new JSONObject();
                    Read(reader, value);
                    into.list.Add(value);
                }
                break;
            case JsonToken.String:
                into.SetKind(Type.STRING);
                string quoted = JsonConvert.ToString((string)reader.Value);
                into.str = quoted.Substring(1, quoted.Length - 2);
                break;
            case JsonToken.Integer:
                into.SetKind(Type.NUMBER);
                if (reader.Value is long l) { into.i = l; into.n = l; into.useInt = true; }
                else into.n = (double)(System.Numerics.BigInteger)reader.Value;
                break;
            case JsonToken.Float:
                into.SetKind(Type.NUMBER);
                into.n = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                break;
            case JsonToken.Boolean:
                into.SetKind(Type.BOOL);
                into.b = (bool)reader.Value;
                break;
            case JsonToken.Null:
            case JsonToken.Undefined:
                into.SetKind(Type.NULL);
                break;
            default:
                throw new JsonReaderException("Unexpected token " + reader.TokenType);
        }
    }

    void SetKind(Type t)
    {
        type = t;
        bool container = t == Type.OBJECT || t == Type.ARRAY || t == Type.NULL;
        list = container ? list ?? new List<JSONObject>() : null;
        keys = t == Type.OBJECT || t == Type.NULL ? keys ?? new List<string>() : null;
    }

    /// <summary>Escapes what would break a JSON string but keeps escape sequences already written.</summary>
    static string Sanitize(string value)
    {
        var sb = new StringBuilder(value.Length);
        for (int k = 0; k < value.Length; k++)
        {
            char c = value[k];
            if (c == '\\')
            {
                char next = k + 1 < value.Length ? value[k + 1] : '\0';
                if ("\"\\/bfnrt".IndexOf(next) >= 0 && next != '\0') { sb.Append(c).Append(next); k++; }
                else if (next == 'u' && k + 5 < value.Length && IsHex(value, k + 2)) { sb.Append(value, k, 6); k += 5; }
                else sb.Append("\\\\");
            }
            else if (c == '"') sb.Append("\\\"");
            else if (c < ' ')
            {
                string quoted = JsonConvert.ToString(c.ToString());
                sb.Append(quoted, 1, quoted.Length - 2);
            }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    static bool IsHex(string s, int start)
    {
        for (int k = start; k < start + 4; k++)
            if (!Uri.IsHexDigit(s[k])) return false;
        return true;
    }

    /// <summary>Makes this an OBJECT (a NULL object becomes one on its first field).</summary>
    void MakeObject()
    {
        if (type == Type.OBJECT) return;
        var names = new List<string>();
        if (type == Type.ARRAY) for (int k = 0; k < list.Count; k++) names.Add(k.ToString(CultureInfo.InvariantCulture));
        else list = new List<JSONObject>();
        keys = names;
        type = Type.OBJECT;
    }

    public void AddField(string name, JSONObject obj)
    {
        MakeObject();
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }

    public void AddField(string name, string val) => AddField(name, StringValue(val));
    public void AddField(string name, int val) => AddField(name, Number(val));
    public void AddField(string name, long val) => AddField(name, Number(val));
    public void AddField(string name, float val) => AddField(name, Number(val));
    public void AddField(string name, bool val) => AddField(name, Bool(val));

    /// <summary>Replaces the field's value, or adds the field when missing.</summary>
    public void SetField(string name, JSONObject obj)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (index < 0) AddField(name, obj);
        else list[index] = obj ?? new JSONObject();
    }

    public void SetField(string name, string val) => SetField(name, StringValue(val));
    public void SetField(string name, int val) => SetField(name, Number(val));
    public void SetField(string name, float val) => SetField(name, Number(val));
    public void SetField(string name, bool val) => SetField(name, Bool(val));

    /// <summary>Adds an element (a NULL object becomes an ARRAY).</summary>
    public void Add(JSONObject obj)
    {
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            keys = null;
            list ??= new List<JSONObject>();
        }
        list.Add(obj ?? new JSONObject());
    }

    public void Add(string val) => Add(StringValue(val));

    public bool HasField(string name) => type == Type.OBJECT && keys.Contains(name);

    /// <summary>The field's value, or null when this is no OBJECT or has no such field.</summary>
    public JSONObject GetField(string name)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return index < 0 ? null : list[index];
    }

    /// <summary>Calls response with the field's value when it exists, else fail with the name.</summary>
    public void GetField(string name, GetFieldResponse response, FieldNotFound fail = null)
    {
        JSONObject value = GetField(name);
        if (value != null) response?.Invoke(value);
        else fail?.Invoke(name);
    }

    public JSONObject this[string name]
    {
        get => GetField(name);
        set => SetField(name, value);
    }

    public override string ToString() => ToString(false);

    /// <summary>The JSON text; pretty puts one field or element a line, indented with tabs.</summary>
    public string ToString(bool pretty)
    {
        var sb = new StringBuilder();
        Print(sb, pretty, 0);
        return sb.ToString();
    }

    void Print(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
            case Type.NUMBER:
                if (useInt) sb.Append(i.ToString(CultureInfo.InvariantCulture));
                else if (double.IsNaN(n) || double.IsInfinity(n)) sb.Append("null");
                else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                sb.Append(isObject ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append('\t', depth + 1);
                    if (isObject) sb.Append(JsonConvert.ToString(keys[k])).Append(pretty ? ": " : ":");
                    list[k].Print(sb, pretty, depth + 1);
                }
                if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
                sb.Append(isObject ? '}' : ']');
                break;
            default: sb.Append("null"); break;
        }
    }
}
