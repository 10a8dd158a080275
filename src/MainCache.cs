/*
 * Keeps a key-value store in one JSONObject, saved as a string under the PlayerPrefs key
 * "MainCache". LoadJson must run before any other call so that Json is a real object. The typed
 * getters return 0, 0f, an empty string, false or null when a key is missing. The setters add or
 * overwrite fields, and SaveJson writes the whole object back. HasCache controls reads: it is
 * false after loading when no saved key exists, and it turns true on the first Set call. Because
 * this is a struct, copies share the same Json object but each copy has its own HasCache flag.
 */
using System.Text;
using UnityEngine;

public struct MainCache
{
    JSONObject Json { get; set; }
    bool HasCache { get; set; }
    string OfflineTime { get; set; }
    int OfflineResources { get; set; }

    /// <summary>
    /// When nothing is saved, Json becomes an empty object so later Set calls have something to add
    /// fields to. HasCache stays false, so every getter reports the key as missing.
    /// </summary>
    public void LoadJson()
    {
        if (false == PlayerPrefs.HasKey("MainCache"))
        {
            HasCache = false;
            Json = new JSONObject();
            return;
        }

        var _json = PlayerPrefs.GetString("MainCache");
        Json = new JSONObject(_json);
        HasCache = true;
    }

    /// <summary>
    /// Serializes the whole object under the same key that LoadJson reads. PlayerPrefs may keep it
    /// only in memory until PlayerPrefs.Save runs or the app quits normally.
    /// </summary>
    public void SaveJson()
    {
        PlayerPrefs.SetString("MainCache", Json.ToString(true));
    }

    /// <summary>
    /// Returns false without touching Json while HasCache is false. This means getters and
    /// DeleteKey never read a cache that was never loaded or written.
    /// </summary>
    public bool HasKey(string _key)
    {
        if(!HasCache)
            return false;
        return Json.HasField(_key);
    }

    public int GetInt(string _key)
    {
        var _result = 0;

        if (false == HasKey(_key))
        {
            LogEmptyMsg(_key);
            return _result;
        }

        _result = (int)Json[_key].intnum;

        return _result;
    }

    public float GetFloat(string _key)
    {
        float _result = 0;

        if (false == HasKey(_key))
        {
            LogEmptyMsg(_key);
            return _result;
        }

        _result = Json[_key].n;

        return _result;
    }

    public string GetString(string _key)
    {
        var _result = string.Empty;

        if (false == HasKey(_key))
        {
            LogEmptyMsg(_key);
            return _result;
        }

        _result = Json[_key].str;

        return _result;
    }

    public bool GetBool(string _key)
    {
        var _result = false;

        if (false == HasKey(_key))
        {
            LogEmptyMsg(_key);
            return _result;
        }

        _result = Json[_key].b;

        return _result;
    }

    public JSONObject GetObject(string _key)
    {
        JSONObject _result = null;

        if (false == HasKey(_key))
        {
            LogEmptyMsg(_key);
            return _result;
        }

        _result = Json[_key];

        return _result;
    }

    /// <summary>
    /// Any Set call turns HasCache on, so values written into a fresh cache become readable.
    /// AddField handles a new key and SetField an existing one, so the same key is never added
    /// twice. The other Set methods follow the same pattern.
    /// </summary>
    public void SetInt(string _key, int _value)
    {
        if(!HasCache)
        {
            HasCache = true;
        }

        if (false == Json.HasField(_key))
        {
            Json.AddField(_key, _value);
            return;
        }

        Json.SetField(_key, _value);
    }

    public void SetFloat(string _key, float _value)
    {
        if(!HasCache)
        {
            HasCache = true;
        }

        if (false == Json.HasField(_key))
        {
            Json.AddField(_key, _value);
            return;
        }

        Json.SetField(_key, _value);
    }

    public void SetString(string _key, string _value)
    {
        if(!HasCache)
        {
            HasCache = true;
        }

        if (false == Json.HasField(_key))
        {
            Json.AddField(_key, _value);
            return;
        }

        Json.SetField(_key, _value);
    }

    public void SetBool(string _key, bool _value)
    {
        if(!HasCache)
        {
            HasCache = true;
        }

        if (false == Json.HasField(_key))
        {
            Json.AddField(_key, _value);
            return;
        }

        Json.SetField(_key, _value);
    }

    public void SetObject(string _key, JSONObject _obj)
    {
        if(!HasCache)
        {
            HasCache = true;
        }

        if(false == Json.HasField(_key))
        {
            Json.AddField(_key, _obj);
            return;
        }

        Json.SetField(_key, _obj);
    }

    /// <summary>
    /// Goes through HasKey, so when HasCache is false it returns before calling RemoveField, even
    /// if Json holds fields.
    /// </summary>
    public void DeleteKey(string _key)
    {
        if (!HasKey(_key))
        {
            LogEmptyMsg(_key);
            return;
        }

        Json.RemoveField(_key);
    }

    void LogEmptyMsg(string _key)
    {
    }

    /// <summary>
    /// Returns the held object itself rather than a copy, so changes made through it change this
    /// cache as well.
    /// </summary>
    public JSONObject ToJson()
    {
        return Json;
    }
}
