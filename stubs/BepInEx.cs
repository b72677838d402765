// Stand-in for the BepInEx plugin loader's API (BepInEx, BepInEx.Configuration, BepInEx.Logging):
// each plugin gets a log named after it and a config file at BepInEx/config/<guid>.cfg under the
// current directory, read and written as the loader does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class BepInPlugin : Attribute
  {
    public BepInPlugin(string GUID, string Name, string Version)
    {
      this.GUID = GUID;
      this.Name = Name;
    }

    public string GUID { get; }
    public string Name { get; }
  }

  public abstract class BaseUnityPlugin : MonoBehaviour
  {
    protected BaseUnityPlugin()
    {
      var info = GetType().GetCustomAttribute<BepInPlugin>();
      Logger = new ManualLogSource(info.Name);
      Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
    }

    protected ManualLogSource Logger { get; }
    protected ConfigFile Config { get; }
  }
}

namespace BepInEx.Configuration
{
  public sealed class ConfigFile
  {
    private static readonly ManualLogSource s_log = new ManualLogSource("BepInEx");
    private readonly string m_path;

    public ConfigFile(string path) { m_path = path; }

    // The value the file holds for the key under its section; a key the file lacks is written
    // into it with its description and default.
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
      var text = Read(section, key);
      if (text == null)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(m_path));
        File.AppendAllText(m_path, $"[{section}]\n\n## {description}\n# Default value: {defaultValue}\n{key} = {defaultValue}\n\n");
        return new ConfigEntry<T>(defaultValue);
      }
      try
      {
        return new ConfigEntry<T>((T)(typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture)));
      }
      catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException)
      {
        s_log.LogWarning($"Could not read the value \"{text}\" of [{section}] {key} in {m_path}; " +
            $"using the default {defaultValue}: {e.Message}");
        return new ConfigEntry<T>(defaultValue);
      }
    }

    private string Read(string section, string key)
    {
      if (!File.Exists(m_path)) return null;
      string current = null;
      foreach (var raw in File.ReadAllLines(m_path))
      {
        var line = raw.Trim();
        if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2).Trim();
        var equals = line.IndexOf('=');
        if (!line.StartsWith("#") && equals > 0 && current == section && line.Substring(0, equals).Trim() == key)
          return line.Substring(equals + 1).Trim();
      }
      return null;
    }
  }

  public sealed class ConfigEntry<T>
  {
    internal ConfigEntry(T value) { Value = value; }

    public T Value { get; }
  }

  // A main key and the modifiers held with it, written "K + LeftShift".
  public struct KeyboardShortcut
  {
    private readonly KeyCode[] m_modifiers;

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
      MainKey = mainKey;
      m_modifiers = modifiers;
    }

    public KeyCode MainKey { get; }
    public IEnumerable<KeyCode> Modifiers => m_modifiers ?? Enumerable.Empty<KeyCode>();

    public override string ToString() => string.Join(" + ", Modifiers.Prepend(MainKey));

    // the form ToString writes; a name that is no key throws
    public static KeyboardShortcut Deserialize(string text)
    {
      var keys = text.Split('+').Select(name => Enum.Parse<KeyCode>(name.Trim())).ToArray();
      return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
    }
  }
}

namespace BepInEx.Logging
{
  public sealed class ManualLogSource
  {
    private readonly string m_source;

    public ManualLogSource(string sourceName) { m_source = sourceName; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    // one line a message, with its level and source, as the loader's console shows them
    private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{m_source,10}] {data}");
  }
}
