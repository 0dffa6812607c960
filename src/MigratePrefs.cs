/*
 * Copies settings and one save slot from Unity PlayerPrefs into three GhettoPrefsInstance stores
 * named "Options", "Keybinds" and "Player". Migrate is the entry point: it checks for old data and
 * an existing "_migrated" flag, records that flag, then runs the options and keybind passes and
 * copies player fields, items and ships. Each typed helper copies a key only when PlayerPrefs has
 * it, so absent keys are skipped rather than written as defaults. Player keys are built from the
 * slot number, a section name and an index, and each store is stamped with "_savetime" and saved
 * after its pass.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using Boo.Lang;
using UnityScript.Lang;
using System;
using System.Collections;

[Serializable]
public class MigratePrefs : MonoBehaviour
{
    /// <summary>
    /// Save slot used in every player key; it is not assigned in this class, so it keeps its
    /// default of 0 and keys read "player.0.…".
    /// </summary>
    [NonSerialized] private static int slot;

    /// <summary>
    /// Old booleans were stored as ints, and only 1 becomes true, so 0, 2 or -1 all migrate as
    /// false.
    /// </summary>
    public static void MigrateBool(string key, GhettoPrefsInstance prefs)
    {
        if (!PlayerPrefs.HasKey(key))
            return;
        prefs.SetBool(key, PlayerPrefs.GetInt(key) == 1);
    }

    public static void MigrateFloat(string key, GhettoPrefsInstance prefs)
    {
        if (!PlayerPrefs.HasKey(key))
            return;
        prefs.SetFloat(key, PlayerPrefs.GetFloat(key));
    }

    /// <summary>
    /// Same existence guard as the other helpers; the value keeps its old int type.
    /// </summary>
    public static void MigrateInt(string key, GhettoPrefsInstance prefs)
    {
        if (!PlayerPrefs.HasKey(key))
            return;
        prefs.SetInt(key, PlayerPrefs.GetInt(key));
    }

    public static void MigrateString(string key, GhettoPrefsInstance prefs)
    {
        if (!PlayerPrefs.HasKey(key))
            return;
        prefs.SetString(key, PlayerPrefs.GetString(key));
    }

    public static void MigrateOptions()
    {
        GhettoPrefsInstance prefs = new GhettoPrefsInstance("Options");
        // Each entry goes through MigrateBool, so a stored int 1 or 0 arrives in the new store as
        // a bool.
        string[] bools = new string[20]
        {
          "zigfrak.options.fullScreenMode",
          Options.fullScreenFlashKey,
          Options.explosionBloomKey,
          Options.pauseOnMissionAddKey,
          Options.effectDetailsKey,
          Options.showDronesKey,
          Options.trackHorizonKey,
          Options.announceMusicTracksKey,
          Options.autoHideToolbarKey,
          Options.showPlayerPortraitKey,
          Options.showTargetPortraitKey,
          Options.showXPWithStatsKey,
          Options.showStatsWithXHairsKey,
          Options.xHairsKey,
          Options.showHeadingKey,
          Options.invertYKey,
          Options.invertYMouseKey,
          Options.fullScreenFlashKey,
          Options.explosionBloomKey,
          Options.pauseOnMissionAddKey
        };
        string key;
        foreach (string key1 in bools)
        {
            key = key1;
            MigrateBool(key, prefs);
        }
        // Screen sizes and numeric options are copied as ints, unchanged.
        foreach (string key1 in new string[15]
        {
          Zigfrak.fullscreenWidthKey,
          Zigfrak.fullscreenHeightKey,
          Zigfrak.windowedWidthKey,
          Zigfrak.windowedHeightKey,
          Options.difficultyKey,
          Options.sensitivityKey,
          Options.keyboardSensitivityKey,
          Options.ambientVolumeKey,
          Options.musicVolumeKey,
          Options.masterVolumeKey,
          Options.qualityLevelKey,
          Options.fovKey,
          Options.exposureKey,
          Options.timeStepKey,
          Options.targetFrameRateKey
        })
        {
            key = key1;
            MigrateInt(key, prefs);
        }
        // The store is stamped with the current Unix time, cast to int, before saving.
        prefs.SetInt("_savetime", (int)Zigfrak.UnixTime());
        prefs.Save();
        Debug.Log((object)"Saved options prefs");
    }

    public static void MigrateKeybinds()
    {
        GhettoPrefsInstance prefs = new GhettoPrefsInstance("Keybinds");
        string key = null;
        // Binding names come from the keys of InputManager's tables, so only bindings known at run
        // time are looked up; a table key X gives "keybind.keys.X".
        IEnumerator enumerator1 = UnityRuntimeServices.GetEnumerator((object)InputManager.keys.Keys);
        while (enumerator1.MoveNext())
        {
            object current = enumerator1.Current;
            key = "keybind.keys." + current;
            UnityRuntimeServices.Update(enumerator1, current);
            MigrateInt(key, prefs);
        }
        IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator((object)InputManager.altKeys.Keys);
        while (enumerator2.MoveNext())
        {
            object current = enumerator2.Current;
            key = "keybind.altKeys." + current;
            UnityRuntimeServices.Update(enumerator2, current);
            MigrateInt(key, prefs);
        }
        IEnumerator enumerator3 = UnityRuntimeServices.GetEnumerator((object)InputManager.negKeys.Keys);
        while (enumerator3.MoveNext())
        {
            object current = enumerator3.Current;
            key = "keybind.negKeys." + current;
            UnityRuntimeServices.Update(enumerator3, current);
            MigrateInt(key, prefs);
        }
        IEnumerator enumerator4 = UnityRuntimeServices.GetEnumerator((object)InputManager.negAltKeys.Keys);
        while (enumerator4.MoveNext())
        {
            object current = enumerator4.Current;
            key = "keybind.negAltKeys." + current;
            UnityRuntimeServices.Update(enumerator4, current);
            MigrateInt(key, prefs);
        }
        // Toolbar bindings are numbered 0 through 23, the same 24 slots copied for the player in
        // Migrate.
        for (int index = 0; index < 24; ++index)
        {
            key = "keybind.toolbar." + index;
            MigrateInt(key, prefs);
        }
        IEnumerator enumerator5 = UnityRuntimeServices.GetEnumerator((object)InputManager.commandKeys.Keys);
        while (enumerator5.MoveNext())
        {
            object obj = enumerator5.Current;
            // Command names are coerced to strings before being joined into the key.
            if (!(obj is string))
                obj = RuntimeServices.Coerce(obj, typeof(string));
            string current = (string)obj;
            key = "keybind.commandKeys." + current;
            UnityRuntimeServices.Update(enumerator5, (object)current);
            MigrateInt(key, prefs);
        }
        IEnumerator enumerator6 = UnityRuntimeServices.GetEnumerator((object)InputManager.altCommandKeys.Keys);
        while (enumerator6.MoveNext())
        {
            object obj = enumerator6.Current;
            if (!(obj is string))
                obj = RuntimeServices.Coerce(obj, typeof(string));
            string current = (string)obj;
            key = "keybind.altCommandKeys." + current;
            UnityRuntimeServices.Update(enumerator6, (object)current);
            MigrateInt(key, prefs);
        }
        prefs.SetInt("_savetime", (int)Zigfrak.UnixTime());
        prefs.Save();
        Debug.Log((object)"Saved keybinds prefs");
    }

    public static void Migrate()
    {
        // The store is opened before any check, but nothing is written to it unless migration goes
        // ahead.
        GhettoPrefsInstance prefs = new GhettoPrefsInstance("Player");
        // Old save data must exist: the first shipyard entry of player 0 serves as the marker,
        // checked with a literal 0 rather than slot.
        if (!PlayerPrefs.HasKey("player.0.shipyard.0"))
            return;
        // If either store holds "_migrated", this has already run, so both are checked.
        if (PlayerPrefs.HasKey("_migrated"))
            return;
        if (prefs.HasKey("_migrated"))
            return;
        Debug.Log((object)"Migrating prefs...");
        // The flag is written and saved in both stores before any copying, so a later launch skips
        // migration even if copying stops partway.
        PlayerPrefs.SetInt("_migrated", 1);
        prefs.SetBool("_migrated", true);
        PlayerPrefs.Save();
        prefs.Save();
        Debug.Log((object)"Created migrated prefs");
        MigratePrefs.MigrateOptions();
        MigratePrefs.MigrateKeybinds();
        MigratePrefs.MigrateString(MasterMenu.versionKey, prefs);
        MigratePrefs.MigrateString(MasterMenu.majorVersionKey, prefs);
        string key = "player." + (object)MigratePrefs.slot + ".name";
        MigratePrefs.MigrateString(key, prefs);
        string factionKey = "player." + (object)MigratePrefs.slot + ".faction";
        MigratePrefs.MigrateInt(factionKey, prefs);
        // One int per Metric value; the enum value is converted to its name when joined, giving
        // "player.0.metric.<name>".
        IEnumerator enumerator1 = UnityRuntimeServices.GetEnumerator((object)Enum.GetValues(typeof(Metric)));
        while (enumerator1.MoveNext())
        {
            Metric current = (Metric)enumerator1.Current;
            string str2 = "player." + (object)MigratePrefs.slot + ".metric." + (object)current;
            UnityRuntimeServices.Update(enumerator1, (object)current);
            MigratePrefs.MigrateInt(str2, prefs);
        }
        IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator((object)Enum.GetValues(typeof(CurrencyType)));
        while (enumerator2.MoveNext())
        {
            CurrencyType current = (CurrencyType)enumerator2.Current;
            // CurrencyType.None has no stored balance and is skipped.
            if (current != CurrencyType.None)
            {
                string str2 = "player." + (object)MigratePrefs.slot + ".currency." + (object)current;
                UnityRuntimeServices.Update(enumerator2, (object)current);
                MigratePrefs.MigrateInt(str2, prefs);
            }
        }
        // Only mission names are copied, one per slot up to maxInventorySlots.
        for (int index = 0; index < SaveGame.maxInventorySlots; ++index)
        {
            string str = "player." + (object)MigratePrefs.slot + ".missions." + (object)index + ".name";
            MigratePrefs.MigrateString(str, prefs);
        }
        // Up to 2500 area entries, each a name string plus a ".count" int.
        for (int index = 0; index < 2500; ++index)
        {
            string str1 = "player." + (object)MigratePrefs.slot + ".areas." + (object)index;
            string str2 = str1 + ".count";
            MigratePrefs.MigrateString(str1, prefs);
            MigratePrefs.MigrateInt(str2, prefs);
        }
        MigratePrefs.MigrateInventory("inventory", prefs);
        // Each weapon port and its ammo are stored as full items and go through MigrateItem with
        // its ".name" guard; engine ports and their fuel below work the same way.
        for (int index = 0; index < SaveGame.maxWeaponPorts; ++index)
        {
            string key1 = "player." + (object)MigratePrefs.slot + ".weaponport." + (object)index;
            MigratePrefs.MigrateItem(key1, prefs);
            string key2 = key1 + ".ammo";
            MigratePrefs.MigrateItem(key2, prefs);
        }
        for (int index = 0; index < SaveGame.maxEnginePorts; ++index)
        {
            string key1 = "player." + (object)MigratePrefs.slot + ".engineport." + (object)index;
            MigratePrefs.MigrateItem(key1, prefs);
            string key2 = key1 + ".fuel";
            MigratePrefs.MigrateItem(key2, prefs);
        }
        string key3 = "player." + (object)MigratePrefs.slot + ".jumpport";
        MigratePrefs.MigrateItem(key3, prefs);
        string key4 = "player." + (object)MigratePrefs.slot + ".armorport";
        MigratePrefs.MigrateItem(key4, prefs);
        string key5 = "player." + (object)MigratePrefs.slot + ".shieldPort";
        MigratePrefs.MigrateItem(key5, prefs);
        string key6 = "player." + (object)MigratePrefs.slot + ".cloakPort";
        MigratePrefs.MigrateItem(key6, prefs);
        MigratePrefs.MigrateInventory("starterItems", prefs);
        MigratePrefs.MigrateInventory("bank", prefs);
        MigratePrefs.MigrateInventory("templates", prefs);
        string str3 = "player." + (object)MigratePrefs.slot + ".galaxy";
        MigratePrefs.MigrateInt(str3, prefs);
        string key7 = "player." + (object)MigratePrefs.slot + ".location";
        MigratePrefs.MigrateString(key7, prefs);
        // Player toolbar slots hold a value under the bare key and a label under ".name".
        for (int index = 0; index < 24; ++index)
        {
            string str1 = "player." + (object)MigratePrefs.slot + ".toolbar." + (object)index;
            string str2 = str1 + ".name";
            MigratePrefs.MigrateString(str1, prefs);
            MigratePrefs.MigrateString(str2, prefs);
        }
        // snapHome is a string with a companion int stored under "snapHomeGalaxy".
        string key8 = "player." + (object)MigratePrefs.slot + ".snapHome";
        MigratePrefs.MigrateString(key8, prefs);
        MigratePrefs.MigrateInt(key8 + "Galaxy", prefs);
        MigratePrefs.MigrateShipyard(prefs);
        prefs.SetInt("_savetime", (int)Zigfrak.UnixTime());
        prefs.Save();
    }

    /// <summary>
    /// Walks every slot of one named container up to slotsCapacity; "inventory" slot 3 becomes
    /// "player.0.inventory.3".
    /// </summary>
    public static void MigrateInventory(string inventoryName, GhettoPrefsInstance prefs)
    {
        for (int index = 0; index < Inventory.slotsCapacity; ++index)
        {
            string key = "player." + (object)MigratePrefs.slot + "." + inventoryName + "." + (object)index;
            MigratePrefs.MigrateItem(key, prefs);
        }
    }

    /// <summary>
    /// An item exists only if its ".name" key does; this check gates all eight fields, each of
    /// which still has its own existence check.
    /// </summary>
    public static void MigrateItem(string key, GhettoPrefsInstance prefs)
    {
        if (!PlayerPrefs.HasKey(key + ".name"))
            return;
        MigratePrefs.MigrateString(key + ".name", prefs);
        MigratePrefs.MigrateInt(key + ".index", prefs);
        MigratePrefs.MigrateFloat(key + ".durability", prefs);
        MigratePrefs.MigrateString(key + ".id", prefs);
        MigratePrefs.MigrateString(key + ".ctime", prefs);
        MigratePrefs.MigrateBool(key + ".unopened", prefs);
        MigratePrefs.MigrateString(key + ".mutator", prefs);
        MigratePrefs.MigrateString(key + ".qualityMutator", prefs);
    }

    /// <summary>
    /// Up to 25 ships; an index is copied only when its bare key exists, so gaps are skipped
    /// instead of ending the loop. Each ship has a string value, a texture index, three RGB colors
    /// as separate floats and a name.
    /// </summary>
    public static void MigrateShipyard(GhettoPrefsInstance prefs)
    {
        for (int index = 0; index < 25; ++index)
        {
            string key1 = "player." + (object)MigratePrefs.slot + ".shipyard." + (object)index;
            if (PlayerPrefs.HasKey(key1))
            {
                string key2 = key1;
                MigratePrefs.MigrateString(key2, prefs);
                string key3 = key1 + ".textureIndex";
                MigratePrefs.MigrateInt(key3, prefs);
                string key4 = key1 + ".mainColor.r";
                MigratePrefs.MigrateFloat(key4, prefs);
                string key5 = key1 + ".mainColor.g";
                MigratePrefs.MigrateFloat(key5, prefs);
                string key6 = key1 + ".mainColor.b";
                MigratePrefs.MigrateFloat(key6, prefs);
                string key7 = key1 + ".highlightColor.r";
                MigratePrefs.MigrateFloat(key7, prefs);
                string key8 = key1 + ".highlightColor.g";
                MigratePrefs.MigrateFloat(key8, prefs);
                string key9 = key1 + ".highlightColor.b";
                MigratePrefs.MigrateFloat(key9, prefs);
                string key10 = key1 + ".reflectionColor.r";
                MigratePrefs.MigrateFloat(key10, prefs);
                string key11 = key1 + ".reflectionColor.g";
                MigratePrefs.MigrateFloat(key11, prefs);
                string key12 = key1 + ".reflectionColor.b";
                MigratePrefs.MigrateFloat(key12, prefs);
                string key13 = key1 + ".name";
                MigratePrefs.MigrateString(key13, prefs);
            }
        }
    }
}
