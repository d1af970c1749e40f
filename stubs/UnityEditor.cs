// Stand-in for the Unity editor: menu items, windows, dialogs on the console, settings in memory,
// and a build pipeline that writes the scene's game object names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class MenuItem(string itemName) : Attribute
    {
        public readonly string menuItem = itemName;
    }

    public static class EditorApplication
    {
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            var method = typeof(MenuItem).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<MenuItem>()?.menuItem == menuItemPath);
            method?.Invoke(null, null);
            return method != null;
        }
    }

    public class EditorWindow
    {
        static readonly List<EditorWindow> open = new();
        public readonly VisualElement rootVisualElement = new();
        public void Repaint() { }
        public void Close() => open.Remove(this);

        public static EditorWindow GetWindow(Type t)
        {
            var window = open.Find(w => w.GetType() == t);
            if (window != null) return window;
            open.Add(window = (EditorWindow)Activator.CreateInstance(t));
            t.GetMethod("CreateGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(window, null);
            return window;
        }
    }

    public static class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Console.WriteLine($"{title}: {message} [{ok}/{cancel}]");
            // Takes the answer from console input instead of a modal dialog. Any line other than
            // the cancel label, including end of input, counts as the first button.
            return cancel == "" || Console.ReadLine() != cancel;
        }
    }

    public static class EditorPrefs
    {
        static readonly Dictionary<string, string> prefs = new();
        public static string GetString(string key) => prefs.GetValueOrDefault(key, "");
        public static void SetString(string key, string value) => prefs[key] = value;
    }

    public enum BuildTargetGroup { Standalone }

    public static class PlayerSettings
    {
        static readonly Dictionary<BuildTargetGroup, string> defines = new();
        public static string GetScriptingDefineSymbolsForGroup(BuildTargetGroup group) => defines.GetValueOrDefault(group, "");
        public static void SetScriptingDefineSymbolsForGroup(BuildTargetGroup group, string symbols) => defines[group] = symbols;
    }

    public static class Selection
    {
        public static Object activeObject;
    }

    public static class BuildPipeline
    {
        /// <summary>
        /// Writes each live GameObject's name, one per line in creation order, instead of building
        /// real bundle content as Unity does.
        /// </summary>
        public static void BuildAssetBundle(string path) => File.WriteAllLines(path, Resources.FindObjectsOfTypeAll<GameObject>().Select(o => o.name));
    }
}
