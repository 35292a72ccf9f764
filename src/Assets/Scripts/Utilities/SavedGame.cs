/*
 * Stores typed values in PlayerPrefs, under either a raw key or a puzzle's SaveAndLoadPrefix plus
 * a key. Every write or delete sets dirty, and Save writes PlayerPrefs to disk only when dirty is
 * set, then clears it. Bools are kept as 1 or 0. Vector3 and Quaternion values keep a true bool
 * under the key itself and one float per component under suffixed keys, and they read back as the
 * supplied default unless the marker and every component exist.
 */
using UnityEngine;

public static class SavedGame
{
    /// <summary>
    /// When set, each typed Get and Set logs its key and value.
    /// </summary>
    static bool DEBUG = false;

    /// <summary>
    /// Public and shared by all callers; any Set or DeleteKey raises it, and only Save clears it.
    /// </summary>
    public static bool dirty;
    
    public static void Set (Puzzle obj, string key, bool value)
    {
        // The Puzzle overloads read obj.SaveAndLoadPrefix, so a null puzzle throws
        // NullReferenceException.
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, bool value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting bool " + key + " = " + (value?"True":"False"));
        PlayerPrefs.SetInt(key, value?1:0);
    }
    
    public static bool Get (Puzzle obj, string key, bool noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static bool Get (string key, bool noExistDefault)
    {
        if(DEBUG) Debug.Log("Getting bool " + key + " = " + (PlayerPrefs.GetInt(key, noExistDefault?1:0) == 1));
        // Any stored int other than 1 reads as false.
        return PlayerPrefs.GetInt(key, noExistDefault?1:0) == 1;
    }
    
    public static void Set (Puzzle obj, string key, int value)
    {
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, int value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting int " + key + " = " + value);
        PlayerPrefs.SetInt(key, value);
    }
    
    public static int Get (Puzzle obj, string key, int noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static int Get (string key, int noExistDefault)
    {
        if(DEBUG) Debug.Log("Getting int " + key + " = " + PlayerPrefs.GetInt(key, noExistDefault));
        return PlayerPrefs.GetInt(key, noExistDefault);
    }
    
    public static void Set (Puzzle obj, string key, float value)
    {
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, float value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting float " + key + " = " + value);
        PlayerPrefs.SetFloat(key, value);
    }
    
    public static float Get (Puzzle obj, string key, float noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static float Get (string key, float noExistDefault)
    {
        if(DEBUG) Debug.Log("Getting float " + key + " = " + PlayerPrefs.GetFloat(key, (noExistDefault)));
        return PlayerPrefs.GetFloat(key, noExistDefault);
    }
    
    public static void Set (Puzzle obj, string key, string value)
    {
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, string value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting string " + key + " = " + value);
        PlayerPrefs.SetString(key, value);
    }
    
    public static string Get (Puzzle obj, string key, string noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static string Get (string key, string noExistDefault)
    {
        if(DEBUG) Debug.Log("Getting string " + key + " = " + PlayerPrefs.GetString(key, noExistDefault));
        return PlayerPrefs.GetString(key, noExistDefault);
    }
    
    public static void Set (Puzzle obj, string key, Vector3 value)
    {
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, Vector3 value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting Vector3 " + key + " = " + value.ToString("G4"));
        // The bool marker under the bare key lets Get tell a saved vector from a missing one; for
        // the key "pos", the components go to "pos_x", "pos_y" and "pos_z".
        SavedGame.Set(key, true);
        PlayerPrefs.SetFloat(key + "_x", value.x);
        PlayerPrefs.SetFloat(key + "_y", value.y);
        PlayerPrefs.SetFloat(key + "_z", value.z);
    }
    
    public static Vector3 Get (Puzzle obj, string key, Vector3 noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static Vector3 Get (string key, Vector3 noExistDefault)
    {
        // A missing or false marker returns the default without reading the components.
        if(!SavedGame.Get(key, false))
            return noExistDefault;
        // NaN serves as the missing-component default, so a vector comes back only when all three
        // components were found.
        float x = PlayerPrefs.GetFloat(key + "_x", float.NaN);
        float y = PlayerPrefs.GetFloat(key + "_y", float.NaN);
        float z = PlayerPrefs.GetFloat(key + "_z", float.NaN);
        Vector3 value;
        if(!float.IsNaN(x) && !float.IsNaN(y) && !float.IsNaN(z))
            value = new Vector3(x, y, z);
        else
            value = noExistDefault;
        if(DEBUG) Debug.Log("Getting Vector3 " + key + " = " + value.ToString("G4"));
        return value;
    }
    
    public static void Set (Puzzle obj, string key, Quaternion value)
    {
        Set(obj.SaveAndLoadPrefix + key, value);
    }
    
    public static void Set (string key, Quaternion value)
    {
        dirty = true;
        if(DEBUG) Debug.Log("Setting Quaternion " + key + " = " + value.ToString("G4"));
        SavedGame.Set(key, true);
        // The Quaternion indexer yields x, y, z and w for 0 to 3, so the key "rotation" stores
        // "rotation0" through "rotation3".
        for(int i = 0; i < 4; i++)
            PlayerPrefs.SetFloat(key + i, value[i]);
    }
    
    public static Quaternion Get (Puzzle obj, string key, Quaternion noExistDefault)
    {
        return Get(obj.SaveAndLoadPrefix + key, noExistDefault);
    }
    
    public static Quaternion Get (string key, Quaternion noExistDefault)
    {
        Quaternion value;
        if(!SavedGame.Get(key, false))
            return noExistDefault;
        // Starts from identity and is overwritten one component at a time; a single missing
        // component replaces the whole result with the default.
        value = Quaternion.identity;
        for(int i = 0; i < 4; i++)
        {
            float val = PlayerPrefs.GetFloat(key + i, float.NaN);
            if(float.IsNaN(val))
            {
                value = noExistDefault;
                break;
            }
            value[i] = val;
        }
        if(DEBUG) Debug.Log("Getting Quaternion " + key + " = " + value.ToString("G4"));
        return value;
    }

    public static void DeleteKey (Puzzle obj, string key)
    {
        SavedGame.DeleteKey(obj.SaveAndLoadPrefix + key);
    }

    public static void DeleteKey (string key)
    {
        dirty = true;
        // Deletes only this key: for a Vector3 or Quaternion that removes the marker, so Get
        // returns the default while the component keys stay stored.
        PlayerPrefs.DeleteKey(key);
    }
    
    public static bool HasKey (Puzzle obj, string key)
    {
        // Checks presence only and leaves dirty alone.
        return PlayerPrefs.HasKey(obj.SaveAndLoadPrefix + key);
    }
    
    public static bool HasKey (string key)
    {
        return PlayerPrefs.HasKey(key);
    }
    
    public static void Save ()
    {
        // Skips the flush when nothing changed; dirty is cleared only after PlayerPrefs.Save
        // returns.
        if(dirty)
        {
            PlayerPrefs.Save();
            dirty = false;    
        }
    }

}
