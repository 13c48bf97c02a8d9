// Stand-in for UnityEngine.Resources and TextAsset: text files from the output's Resources folder.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string assetName) { data = bytes; name = assetName; }

        public string text => Encoding.UTF8.GetString(data);
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".json", ".txt", ".bytes" };

        /// <summary>
        /// Finds only .json, .txt or .bytes files and returns them as TextAsset; Unity's
        /// Resources.Load can return any asset type.
        /// </summary>
        public static Object Load(string path)
        {
            string baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (var ext in extensions)
                if (File.Exists(baseName + ext)) return new TextAsset(File.ReadAllBytes(baseName + ext), Path.GetFileName(path));
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
