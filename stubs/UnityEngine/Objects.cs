// A stand-in for the Unity engine, which does not run here: its objects, components and console,
// with only what the library, its example and its tests call. There is no scene and no frame loop;
// the caller plays the frame loop with GameObject.Find(name).SendMessage("Update").
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideInHierarchy = 1
    }

    public class Object
    {
        public HideFlags hideFlags;

        // No scene is ever loaded here, so every object already lives until the process ends.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        private readonly string name;

        public GameObject(string name)
        {
            this.name = name;
            objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return objects.Find(gameObject => gameObject.name == name);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the method of that name, public or private, on each component that has one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(component, null);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
