// Stand-in for the game's input and text services: ZInput (keys, buttons, pointer) and Localization.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Keys, mouse buttons ("Mouse0".."Mouse6", as KeyCode names) and the game's named buttons
/// ("AltPlace", "JoyLStick"), all by name; the stub-only Hold/Release/Press/EndFrame drive them.
/// </summary>
public static class ZInput
{
    private static readonly HashSet<string> _held = new HashSet<string>();
    private static readonly HashSet<string> _tapped = new HashSet<string>();
    private static readonly HashSet<string> _down = new HashSet<string>();

    /// <summary>Screen position of the pointer (setter: stub only).</summary>
    public static Vector3 pointerPosition { get; set; }

    public static bool GetButton(string name)
    {
        return _held.Contains(name) || _tapped.Contains(name);
    }

    public static bool GetButtonDown(string name)
    {
        return _down.Contains(name);
    }

    public static bool GetKey(KeyCode key)
    {
        return GetButton(key.ToString());
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return GetButtonDown(key.ToString());
    }

    public static bool GetMouseButton(int button)
    {
        return GetButton("Mouse" + button);
    }

    public static bool GetMouseButtonDown(int button)
    {
        return GetButtonDown("Mouse" + button);
    }

    /// <summary>Stub only: the key or button goes down (down in the next frame) and stays held.</summary>
    public static void Hold(string name)
    {
        if (_held.Add(name))
        {
            _down.Add(name);
        }
    }

    /// <summary>Stub only: the key or button is let go.</summary>
    public static void Release(string name)
    {
        _held.Remove(name);
    }

    /// <summary>Stub only: the key or button is down and held for the next frame only.</summary>
    public static void Press(string name)
    {
        _tapped.Add(name);
        _down.Add(name);
    }

    /// <summary>Stub only: call after each frame; ends the one-frame presses.</summary>
    public static void EndFrame()
    {
        _tapped.Clear();
        _down.Clear();
    }
}

/// <summary>The game's texts: "$token" words of the selected language.</summary>
public class Localization
{
    private static Localization _instance;
    private readonly Dictionary<string, string> _words = new Dictionary<string, string>
    {
        ["inventory_craftbutton"] = "Craft",
        ["inventory_upgradebutton"] = "Upgrade",
        ["inventory_crafting"] = "Crafting",
        ["inventory_repair"] = "Repair",
        ["inventory_takeall"] = "Take all",
        ["inventory_stackall"] = "Stack all",
        ["inventory_full"] = "Inventory is full",
        ["msg_repaired"] = "{0} repaired",
        ["msg_doesnotneedrepair"] = "Nothing to repair",
        ["msg_missingrequirement"] = "Missing requirements",
        ["msg_inuse"] = "In use",
        ["piece_chest"] = "Chest",
    };
    private string _language = "English";

    public static Localization instance => _instance ??= new Localization();

    public string GetSelectedLanguage()
    {
        return _language;
    }

    public void SetLanguage(string language)
    {
        _language = language;
    }

    /// <summary>Adds or replaces a word; the key has no '$'.</summary>
    public void AddWord(string key, string value)
    {
        _words[key] = value;
    }

    /// <summary>Replaces every $token it knows.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return Regex.Replace(text, @"\$[A-Za-z0-9_]+", m => _words.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
    }

    /// <summary>Localizes the token, then puts the localized words in for {0}, {1}, ...</summary>
    public string Localize(string token, params string[] words)
    {
        string text = Localize(token);
        for (int i = 0; i < words.Length; i++)
        {
            text = text.Replace("{" + i + "}", Localize(words[i]));
        }
        return text;
    }
}
