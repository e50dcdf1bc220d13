// Stand-in for the JSONObject library (plain re-implementation for the host; not the library's code).
// Parsing hands on to System.Text.Json; printing is compact, keeps field order, prints whole
// numbers as integers and other numbers in the invariant culture with round-trip precision.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public string str;
    public float n;
    public long i;
    public bool b;

    Type type = Type.NULL;
    List<JSONObject> list;
    List<string> keys;
    bool useInt;

    public JSONObject() : this(Type.OBJECT) { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT || t == Type.ARRAY)
        {
            list = new List<JSONObject>();
            if (t == Type.OBJECT) keys = new List<string>();
        }
    }

    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            From(doc.RootElement);
        }
        catch (JsonException e)
        {
            Debug.LogWarning("JSONObject: cannot parse: " + e.Message);
            type = Type.NULL;
            list = null;
            keys = null;
        }
    }

    JSONObject(JsonElement e) => From(e);

    void From(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                list = new List<JSONObject>();
                keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(new JSONObject(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long l))
                {
                    useInt = true;
                    i = l;
                    n = l;
                }
                else
                {
                    n = e.GetSingle();
                    i = (long)n;
                }
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.GetBoolean();
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    public float f => n;

    /// <summary>
    /// With no list (a string, number, bool or null value) this stub counts 0, where JSONObject
    /// itself returns -1.
    /// </summary>
    public int Count => list == null ? 0 : list.Count;

    /// <summary>
    /// An index out of range, a negative one, or a value that holds no list gives null here.
    /// JSONObject itself compares only against list.Count, so a negative index or a missing list
    /// throws there.
    /// </summary>
    public JSONObject this[int index] => list != null && index >= 0 && index < list.Count ? list[index] : null;

    public JSONObject this[string key] => GetField(key);

    public bool HasField(string name) => type == Type.OBJECT && keys.Contains(name);

    JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public void Add(int val) => Add(new JSONObject(Type.NUMBER) { useInt = true, i = val, n = val });

    void Add(JSONObject obj)
    {
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list ??= new List<JSONObject>();
        }
        list.Add(obj);
    }

    public void AddField(string name, string val) => AddField(name, new JSONObject(Type.STRING) { str = val });
    public void AddField(string name, int val) => AddField(name, new JSONObject(Type.NUMBER) { useInt = true, i = val, n = val });
    public void AddField(string name, float val) => AddField(name, new JSONObject(Type.NUMBER) { n = val, i = (long)val });
    public void AddField(string name, bool val) => AddField(name, new JSONObject(Type.BOOL) { b = val });

    public void AddField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            list ??= new List<JSONObject>();
            keys ??= new List<string>();
        }
        keys.Add(name);
        list.Add(obj ?? new JSONObject(Type.NULL));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    Quote(sb, keys[k]);
                    sb.Append(':');
                    list[k].Print(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    list[k].Print(sb);
                }
                sb.Append(']');
                break;
            case Type.STRING:
                Quote(sb, str);
                break;
            case Type.NUMBER:
                sb.Append(useInt ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    static void Quote(StringBuilder sb, string s)
    {
        if (s == null)
        {
            sb.Append("null");
            return;
        }
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
