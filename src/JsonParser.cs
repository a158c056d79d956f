using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace NorteZo
{
    /// <summary>
    /// Reads the manifest format of Checker's EmbeddedJson: "manifest_version", "domain",
    /// "generated" and "tools", whose objects use the short names "n", "s", "c", "v" and "d".
    /// </summary>
    internal static class JsonParser
    {
        /// <summary>
        /// Returns null for valid JSON that is not an object; text that is not JSON throws. A
        /// field that is left out reads as "".
        /// </summary>
        public static Manifest ParseManifest(string json)
        {
            var root = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            if (root == null) return null;

            var m = new Manifest
            {
                ManifestVersion = Get(root, "manifest_version"),
                Domain = Get(root, "domain"),
                Generated = Get(root, "generated")
            };
            object tools;
            if (root.TryGetValue("tools", out tools) && tools is object[])
            {
                foreach (object o in (object[])tools)
                {
                    var t = o as Dictionary<string, object>;
                    if (t == null) continue;
                    m.Tools.Add(new ToolItem
                    {
                        Name = Get(t, "n"),
                        Slug = Get(t, "s"),
                        Category = Get(t, "c"),
                        Version = Get(t, "v"),
                        PageUrl = Get(t, "d")
                    });
                }
            }
            return m;
        }

        private static string Get(Dictionary<string, object> obj, string name)
        {
            object v;
            return obj.TryGetValue(name, out v) ? (v as string) ?? "" : "";
        }
    }
}
