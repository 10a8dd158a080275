/*
 * Lazily created singleton that wraps native key-value functions statically linked into the player
 * through the "__Internal" import. Each setter, and Reset, calls its native function, logs, then
 * asks for a synchronize right away. Getters call native code, log the result and return it,
 * without synchronizing first.
 */
using System.Runtime.InteropServices;
using UnityEngine;


public class iCloudSave {
    private static iCloudSave _instance;

    // API
    [DllImport ("__Internal", EntryPoint="iCloudKV_Synchronize")]
    static extern void	iCloudKV_Synchronize();
    [DllImport ("__Internal", EntryPoint="iCloudKV_SetInt")]
    static extern void	iCloudKV_SetInt(string _key, int _value);
    [DllImport ("__Internal", EntryPoint="iCloudKV_SetFloat")]
    static extern void	iCloudKV_SetFloat(string _key, float _value);
    [DllImport ("__Internal", EntryPoint="iCloudKV_SetString")]
    static extern void	iCloudKV_SetString(string _key, string _value);

    [DllImport ("__Internal", EntryPoint="iCloudKV_GetInt")]
    static extern int	iCloudKV_GetInt(string _key);
    [DllImport ("__Internal", EntryPoint="iCloudKV_GetFloat")]
    static extern float iCloudKV_GetFloat(string _key);
    [DllImport ("__Internal", EntryPoint="iCloudKV_GetString")]
    static extern string iCloudKV_GetString(string _key);

    [DllImport ("__Internal", EntryPoint="iCloudKV_Reset")]
    static extern void	iCloudKV_Reset();

    public static iCloudSave Instance
    {
        get
        {
            // The instance is created on first access and reused afterwards; the class holds no
            // other state.
            if(_instance == null)
                _instance = new iCloudSave();
            return _instance;
        }
    }

    public void Synchronize()
    {
        iCloudKV_Synchronize();
        Debug.Log("iCloudSave has synchronize!!");
    }
    
    public void SetInt(string _key, int _value)
    {
        iCloudKV_SetInt(_key, _value);
        // Every set writes the key and value to the Unity log, including full string contents.
        Debug.Log("iCloud set int " + _value + " to '" + _key + "'");
        // Synchronizing after each set means writing several keys in a row issues one synchronize
        // per key.
        Synchronize();
    }

    public void SetFloat(string _key, float _value)
    {
        iCloudKV_SetFloat(_key, _value);
        Debug.Log("iCloud set float " + _value + " to '" + _key + "'");
        Synchronize();
    }

    public void SetString(string _key, string _value)
    {
        iCloudKV_SetString(_key, _value);
        Debug.Log("iCloud set string " + _value + " to '" + _key + "'");
        Synchronize();
    }
        
    public int GetInt(string _key)
    {
        // No synchronize runs before a read, so the value is whatever the native store holds at
        // that moment.
        var _value = iCloudKV_GetInt(_key);
        Debug.Log("iCloud get int '" + _key + "': " + _value);
        return _value;
    }

    public float GetFloat(string _key)
    {
        var _value = iCloudKV_GetFloat(_key);
        Debug.Log("iCloud get float '" + _key + "': " + _value);
        return _value;
    }

    public string GetString(string _key)
    {
        var _value = iCloudKV_GetString(_key);
        Debug.Log("iCloud get string '" + _key + "': " + _value);
        return _value;
    }


    public void Reset()
    {
        iCloudKV_Reset();
        Debug.Log("iCloudSave has been cleaned!!");
        // The wipe is followed by a synchronize, as the setters are.
        Synchronize();
    }
}
