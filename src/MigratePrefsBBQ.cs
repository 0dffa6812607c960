/*
 * Moves settings from older prefs files into renamed ones, rewriting key names along the way.
 * MigrateAll runs only when the new main prefs file is absent; it converts the main file with bank
 * entries split out, makes the result the current prefs, then converts the options and input
 * files. Migrate takes the old file's dictionary, copies bank entries to shared prefs, drops and
 * renames keys, converts item timestamps, strips prefixes and loads the result into the new store
 * before saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;
using System.IO;
using System.Collections;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class MigratePrefsBBQ : MonoBehaviour
{
    public static void MigrateAll()
    {
        // The new file's existence is the only guard, so this stays skipped for as long as that
        // file exists.
        if (File.Exists(GhettoPrefsInstance.PathForName(MasterMenu.prefsFilename)))
            return;
        GhettoPrefsInstance newPrefs = new GhettoPrefsInstance(MasterMenu.prefsFilename);
        MigratePrefsBBQ.Migrate(new GhettoPrefsInstance(MasterMenu.oldPrefsFilename), newPrefs, true);
        // Set as current right after the main pass, before the options and input passes run.
        GhettoPrefs.current = newPrefs;
        MigratePrefsBBQ.Migrate(new GhettoPrefsInstance(Options.oldPrefsFilename), new GhettoPrefsInstance(Options.prefsFilename), false);
        MigratePrefsBBQ.Migrate(new GhettoPrefsInstance(InputManager.oldPrefsFilename), new GhettoPrefsInstance(InputManager.prefsFilename), false);
    }

    public static void Migrate(GhettoPrefsInstance oldPrefs,
            GhettoPrefsInstance newPrefs, bool withBank)
    {
        Debug.Log((object)("Migrating " + oldPrefs.Name() + " prefs for Backyard BBQ..."));
        // The edits below change this dictionary, which is then loaded whole into newPrefs.
        Dictionary<string, object> dictionary1 = oldPrefs.Dict();
        HashSet<string> hashSet = null;
        string key;
        if (withBank)
        {
            var tmp = dictionary1.Keys;
            // Keys are copied into a set so the loop walks a fixed list.
            hashSet = new HashSet<string>(tmp);
            IEnumerator enumerator = UnityRuntimeServices.GetEnumerator((object)hashSet);
            while (enumerator.MoveNext())
            {
                object obj = enumerator.Current;
                if (!(obj is string))
                    obj = RuntimeServices.Coerce(obj, typeof(string));
                key = (string)obj;
                // Keys starting "bank." and longer than the prefix are copied into shared prefs;
                // they also stay in this dictionary and so reach the new store.
                if (key.Length > 5 && key.Substring(0, 5) == "bank.")
                {
                    Dictionary<string, object> dictionary2 = Zigfrak.sharedPrefs.Dict();
                    string index = key;
                    dictionary2[index] = dictionary1[key];
                    UnityRuntimeServices.Update(enumerator, (object)key);
                }
            }
            Zigfrak.sharedPrefs.Save();
        }
        string[] strArray = new string[]
        {
      "zigfrak.options.mouseSteeringMode",
      "zigfrak.options.fullScreenMode",
      MasterMenu.versionKey,
      MasterMenu.majorVersionKey
        };
        // Obsolete option and version keys are dropped before any renaming.
        foreach (object obj in strArray)
            if (dictionary1.ContainsKey((string)obj))
                dictionary1.Remove((string)obj);
        // Maps old key names to new ones; "zigfrak.launchInFullscreen" moves to
        // Zigfrak.fullscreenModeKey with the same value.
        Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
        dictionary3["zigfrak.launchInFullscreen"] = Zigfrak.fullscreenModeKey;
        dictionary3["zigfrak.fullscreenRes.width"] = Zigfrak.fullscreenWidthKey;
        dictionary3["zigfrak.fullscreenRes.height"] = Zigfrak.fullscreenHeightKey;
        dictionary3["zigfrak.windowedRes.width"] = Zigfrak.windowedWidthKey;
        dictionary3["zigfrak.windowedRes.height"] = Zigfrak.windowedHeightKey;
        dictionary3["zigfrak.options.fullScreenFlash"] = "fullscreenFlash";
        IEnumerator enumerator1 = UnityRuntimeServices.GetEnumerator((object)dictionary3.Keys);
        while (enumerator1.MoveNext())
        {
            string key2;
            object obj = enumerator1.Current;
            if (!(obj is string))
                obj = RuntimeServices.Coerce(obj, typeof(string));
            key2 = (string)obj;
            if (dictionary1.ContainsKey(key2))
            {
                dictionary1[dictionary3[key2]] = dictionary1[key2];
                UnityRuntimeServices.Update(enumerator1, (object)key2);
                dictionary1.Remove(key2);
                UnityRuntimeServices.Update(enumerator1, (object)key2);
            }
        }
        string str1 = "player.0.";
        int num = 9;
        // Snapshot the keys again because this loop adds and removes entries, which a live
        // Dictionary enumeration rejects with an exception.
        hashSet = new HashSet<string>((IEnumerable<string>)dictionary1.Keys);
        IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator((object)hashSet);
        while (enumerator2.MoveNext())
        {
            string key2;
            object obj = enumerator2.Current;
            if (!(obj is string))
                obj = RuntimeServices.Coerce(obj, typeof(string));
            key2 = (string)obj;
            string key3 = (string)null;
            // Option keys lose their prefix, e.g. "zigfrak.options.invertY" becomes "invertY".
            if (key2.Length > 16 && key2.Substring(0, 16) == "zigfrak.options.")
            {
                key3 = key2.Replace("zigfrak.options.", string.Empty);
                UnityRuntimeServices.Update(enumerator2, (object)key2);
                dictionary1[key3] = dictionary1[key2];
                UnityRuntimeServices.Update(enumerator2, (object)key2);
                dictionary1.Remove(key2);
                UnityRuntimeServices.Update(enumerator2, (object)key2);
            }
            // Item timestamps stored as strings are parsed to doubles; a value that fails to parse
            // is left as it was.
            if (key2.Length > 6 && key2.Substring(key2.Length - 6, 6) == ".ctime")
            {
                try
                {
                    double num1 = Convert.ToDouble(oldPrefs.GetString(key2));
                    UnityRuntimeServices.Update(enumerator2, (object)key2);
                    dictionary1[key2] = (object)num1;
                    UnityRuntimeServices.Update(enumerator2, (object)key2);
                }
                catch (Exception)
                {
                }
            }
            // num is the length of "player.0." (9), so slot 0 keys move to bare names, e.g.
            // "player.0.galaxy" becomes "galaxy"; this runs after the timestamp step, so converted
            // values are the ones moved.
            if (key2.Length > num &&
                key2.Substring(0, num) == str1)
            {
                key3 = key2.Replace(str1, string.Empty);
                UnityRuntimeServices.Update(enumerator2, (object)key2);
                dictionary1[key3] = dictionary1[key2];
                UnityRuntimeServices.Update(enumerator2, (object)key2);
                dictionary1.Remove(key2);
                UnityRuntimeServices.Update(enumerator2, (object)key2);
            }
        }
        // Saved toolbar slots are reset before the migrated data is loaded.
        CommandToolbar.ResetSavedSlots();
        newPrefs.LoadFromDict(dictionary1);
        // Horizon tracking is forced on in every migrated store, whatever the old value was.
        newPrefs.SetBool(Options.trackHorizonKey, true);
        newPrefs.Save();
        Debug.Log((object)("Done importing " + oldPrefs.Name() + " prefs to Backyard BBQ."));
    }
}
