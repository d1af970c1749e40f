// Stand-in for the Unity engine: the scene is the list of live objects in memory; nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> live = new();
        public string name;
        public Object() => live.Add(this);
        public static void DestroyImmediate(Object obj) => live.Remove(obj);
    }

    public class GameObject : Object
    {
        public GameObject(string name) => this.name = name;
        /// <summary>
        /// Creates a separate live object carrying the game object's name and not attached to it,
        /// unlike Unity, where a component belongs to its game object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() => new T { name = name };
    }

    public class Component : Object { }

    public class MonoBehaviour : Component { }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public static class Application
    {
        public static bool isEditor => true;
        public static string unityVersion => "2022.3.22f1";
        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "WeldaRia")).FullName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
