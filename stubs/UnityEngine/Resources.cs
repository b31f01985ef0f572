// Plain stand-in for the Unity engine (not Unity's code): Resources serves what the host added; missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        static readonly Type[] art = { typeof(Sprite), typeof(AudioClip), typeof(RuntimeAnimatorController), typeof(Audio.AudioMixer), typeof(Texture2D), typeof(Material) };

        public static Object Load(string path) { return Load<Object>(path); }

        /// <summary>
        /// Unity returns null for a path with no asset, but this stub returns a new blank
        /// placeholder of an art type and caches it under that path.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out Object found) && found is T t) return t;
            if (found is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            if (!art.Any(a => a.IsAssignableFrom(typeof(T)) && typeof(T) != typeof(Object))) return null;
            var placeholder = (T)Activator.CreateInstance(typeof(T), true);
            placeholder.name = path;
            assets[path] = placeholder;
            return placeholder;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return assets.Where(a => a.Key == path || a.Key.StartsWith(path + "/")).Select(a => a.Value).OfType<T>().ToArray();
        }
    }
}
