// Stand-in for UnityEngine.Resources and TextAsset: registered objects by path, else text files from the output's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string assetName) { data = bytes; name = assetName; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly string[] extensions = { ".json", ".txt", ".bytes" };

        // Stand-in addition: Load(path) returns this object from now on.
        public static void Register(string path, Object obj) => registered[path] = obj;

        public static Object Load(string path)
        {
            if (registered.TryGetValue(path, out var obj)) return obj;
            string baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (var ext in extensions)
                if (File.Exists(baseName + ext)) return new TextAsset(File.ReadAllBytes(baseName + ext), Path.GetFileName(path));
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
