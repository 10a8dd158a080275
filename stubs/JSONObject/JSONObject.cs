// Stand-in for the JSONObject library (with the project's intnum): a small JSON tree parsed and printed through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public float n;
    public bool b;
    long whole;
    bool isInt;

    /// <summary>The number as an int (a fraction is cut off).</summary>
    public int intnum => (int)whole;

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT)
            list = new List<JSONObject>();
        if (t == Type.OBJECT)
            keys = new List<string>();
    }

    /// <summary>Parses JSON text; text that is not JSON gives a NULL object.</summary>
    public JSONObject(string json)
    {
        try
        {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            Fill(JToken.ReadFrom(reader));
        }
        catch (Exception)
        {
            type = Type.NULL;
            list = null;
            keys = null;
        }
    }

    void Fill(JToken t)
    {
        switch (t.Type)
        {
            case JTokenType.Object:
                type = Type.OBJECT;
                keys = new List<string>();
                list = new List<JSONObject>();
                foreach (var p in ((JObject)t).Properties())
                {
                    var child = new JSONObject();
                    child.Fill(p.Value);
                    keys.Add(p.Name);
                    list.Add(child);
                }
                break;
            case JTokenType.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (var item in t)
                {
                    var child = new JSONObject();
                    child.Fill(item);
                    list.Add(child);
                }
                break;
            case JTokenType.Integer:
            case JTokenType.Float:
                var value = ((JValue)t).Value;
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                type = Type.NUMBER;
                isInt = t.Type == JTokenType.Integer;
                n = (float)d;
                whole = value is long l ? l : (long)d;
                break;
            case JTokenType.String:
                type = Type.STRING;
                str = (string)t;
                break;
            case JTokenType.Boolean:
                type = Type.BOOL;
                b = (bool)t;
                break;
        }
    }

    static JSONObject Number(double d, bool isInt) => new JSONObject { type = Type.NUMBER, n = (float)d, whole = (long)d, isInt = isInt };

    static JSONObject Text(string s) => s == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = s };

    static JSONObject Bool(bool v) => new JSONObject { type = Type.BOOL, b = v };

    /// <summary>
    /// An object without a list (NULL, STRING, NUMBER or BOOL) counts 0 here, while the JSONObject
    /// library gives -1 when there is no list.
    /// </summary>
    public int Count => list == null ? 0 : list.Count;

    /// <summary>
    /// A missing list or a negative index gives null here; the JSONObject library reads its list
    /// directly, so those cases throw there.
    /// </summary>
    public JSONObject this[int index] => list != null && index >= 0 && index < list.Count ? list[index] : null;

    /// <summary>The value of the first field of that name, or null.</summary>
    public JSONObject this[string index]
    {
        get
        {
            int k = type == Type.OBJECT ? keys.IndexOf(index) : -1;
            return k < 0 ? null : list[k];
        }
    }

    public bool HasField(string name) => type == Type.OBJECT && keys.Contains(name);

    /// <summary>Appends a field (a NULL object becomes an OBJECT); an existing name is not replaced.</summary>
    public void AddField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            keys = new List<string>();
            list = new List<JSONObject>();
        }
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }

    public void AddField(string name, string val) { AddField(name, Text(val)); }
    public void AddField(string name, int val) { AddField(name, Number(val, true)); }
    public void AddField(string name, float val) { AddField(name, Number(val, false)); }
    public void AddField(string name, bool val) { AddField(name, Bool(val)); }

    /// <summary>Replaces the field's value, or adds the field when it is missing.</summary>
    public void SetField(string name, JSONObject obj)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (k < 0)
            AddField(name, obj);
        else
            list[k] = obj ?? new JSONObject();
    }

    public void SetField(string name, string val) { SetField(name, Text(val)); }
    public void SetField(string name, int val) { SetField(name, Number(val, true)); }
    public void SetField(string name, float val) { SetField(name, Number(val, false)); }
    public void SetField(string name, bool val) { SetField(name, Bool(val)); }

    public void RemoveField(string name)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (k < 0)
            return;
        keys.RemoveAt(k);
        list.RemoveAt(k);
    }

    /// <summary>Appends a number to an array (a NULL object becomes an ARRAY).</summary>
    public void Add(float val)
    {
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            keys = null;
            list = new List<JSONObject>();
        }
        list.Add(Number(val, false));
    }

    public override string ToString() => ToString(false);

    public string ToString(bool pretty)
    {
        var sw = new StringWriter(CultureInfo.InvariantCulture);
        using (var w = new JsonTextWriter(sw))
        {
            w.Formatting = pretty ? Formatting.Indented : Formatting.None;
            w.FloatFormatHandling = FloatFormatHandling.Symbol;
            Write(w);
        }
        return sw.ToString();
    }

    void Write(JsonWriter w)
    {
        switch (type)
        {
            case Type.OBJECT:
                w.WriteStartObject();
                for (int k = 0; k < list.Count; k++)
                {
                    w.WritePropertyName(keys[k]);
                    list[k].Write(w);
                }
                w.WriteEndObject();
                break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (var item in list)
                    item.Write(w);
                w.WriteEndArray();
                break;
            case Type.STRING: w.WriteValue(str); break;
            case Type.NUMBER:
                if (isInt) w.WriteValue(whole);
                else w.WriteValue(n);
                break;
            case Type.BOOL: w.WriteValue(b); break;
            default: w.WriteNull(); break;
        }
    }
}
