// Stand-in for Unity's AssetBundle, SpriteAtlas and SpriteAtlasManager. The stand-in reads bundles in a plain text
// form instead of Unity's binary one:
//   first line: "UnityTextBundle 1" (anything else is not a bundle, and loading it gives null)
//   "atlas TAG SPRITE..."            a sprite atlas and the names of its (blank) sprites
//   "NAME [Component...] [key=value...]"  a node; at indent 0 a prefab, deeper lines nest by indentation
//   "NAME &PREFAB [key=value...]"   a node that is a copy of another prefab of the bundle, renamed NAME
// Keys: at=x,y (anchoredPosition) size=w,h (sizeDelta) anchor=x,y anchors=x0,y0,x1,y1 pivot=x,y rot=z
// sprite=NAME type=Filled (Image) order=N (Canvas) active=false disable=COMPONENT[,COMPONENT].
// As in Unity, a bundle cannot be loaded again while the same bundle is loaded. Components are Unity type names (Image, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private const string Header = "UnityTextBundle 1";
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        private List<Object> _assets = new List<Object>();
        private string _content;

        private sealed class Node
        {
            internal string Name, Copy;
            internal int Indent;
            internal readonly List<string> Components = new List<string>();
            internal readonly List<(string Key, string Value)> Properties = new List<(string, string)>();
            internal readonly List<Node> Children = new List<Node>();
        }

        /// <summary>
        /// A missing file gives null here with no message; Unity also returns null for a missing
        /// file but logs an error.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string content = Encoding.UTF8.GetString(binary).Replace("\r", string.Empty);
            string[] lines = content.Split('\n');
            if (lines[0].Trim() != Header) return null;
            if (s_loaded.Exists(b => b._content == content))
            {
                System.Console.WriteLine("[Error:Unity] The AssetBundle can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            try
            {
                AssetBundle bundle = Parse(lines);
                bundle._content = content;
                s_loaded.Add(bundle);
                return bundle;
            }
            catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is IndexOutOfRangeException)
            {
                System.Console.WriteLine("[Error:Unity] Invalid AssetBundle: " + e.Message);
                return null;
            }
        }

        private static AssetBundle Parse(string[] lines)
        {
            var bundle = new AssetBundle();
            var sprites = new Dictionary<string, Sprite>();
            var prefabs = new Dictionary<string, Node>();
            var stack = new Stack<Node>();
            foreach (string raw in lines.Skip(1))
            {
                string text = raw.TrimEnd();
                if (text.Trim().Length == 0 || text.TrimStart().StartsWith("#")) continue;
                int indent = text.Length - text.TrimStart().Length;
                string[] tokens = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (indent == 0 && tokens[0] == "atlas")
                {
                    var atlas = new SpriteAtlas { tag = tokens[1], name = tokens[1] };
                    foreach (string spriteName in tokens.Skip(2)) sprites[spriteName] = new Sprite { name = spriteName };
                    bundle._assets.Add(atlas);
                    continue;
                }
                var node = new Node { Name = tokens[0], Indent = indent };
                foreach (string token in tokens.Skip(1))
                {
                    int eq = token.IndexOf('=');
                    if (token.StartsWith("&")) node.Copy = token.Substring(1);
                    else if (eq > 0) node.Properties.Add((token.Substring(0, eq), token.Substring(eq + 1)));
                    else node.Components.Add(token);
                }
                while (stack.Count > 0 && stack.Peek().Indent >= indent) stack.Pop();
                if (stack.Count == 0)
                {
                    if (indent != 0) throw new FormatException("unexpected indentation: " + text);
                    prefabs[node.Name] = node;
                }
                else stack.Peek().Children.Add(node);
                stack.Push(node);
            }

            var built = new Dictionary<string, GameObject>();
            GameObject BuildPrefab(string prefabName)
            {
                if (built.TryGetValue(prefabName, out GameObject done))
                    return done ?? throw new FormatException("prefab copies itself: " + prefabName);
                built[prefabName] = null;
                return built[prefabName] = Build(prefabs[prefabName], null);
            }
            GameObject Build(Node node, Transform parent)
            {
                GameObject go;
                if (node.Copy != null)
                {
                    go = Instantiate(BuildPrefab(node.Copy), parent, false);
                    go.name = node.Name;
                }
                else
                {
                    go = new GameObject(node.Name, typeof(RectTransform));
                    go.transform.SetParent(parent, false);
                }
                foreach (string component in node.Components) go.AddComponent(ComponentType(component));
                foreach ((string key, string value) in node.Properties) Apply(go, key, value, sprites);
                foreach (Node child in node.Children) Build(child, go.transform);
                return go;
            }
            foreach (string prefabName in prefabs.Keys) bundle._assets.Add(BuildPrefab(prefabName));
            foreach (SpriteAtlas atlas in bundle._assets.OfType<SpriteAtlas>()) atlas.m_sprites.AddRange(sprites.Values);
            // Assets are not in the scene: their behaviours get no messages.
            foreach (GameObject prefab in bundle._assets.OfType<GameObject>())
                foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.m_asset = true;
                    foreach (MonoBehaviour b in t.gameObject.m_components.OfType<MonoBehaviour>()) b.m_running = false;
                }
            return bundle;
        }

        private static Type ComponentType(string typeName) =>
            typeof(Object).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            ?? throw new FormatException("unknown component: " + typeName);

        private static void Apply(GameObject go, string key, string value, Dictionary<string, Sprite> sprites)
        {
            float[] n = key == "sprite" || key == "type" || key == "active" || key == "disable"
                ? Array.Empty<float>()
                : value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            var rect = (RectTransform)go.transform;
            switch (key)
            {
                case "at": rect.anchoredPosition = new Vector2(n[0], n[1]); break;
                case "size": rect.sizeDelta = new Vector2(n[0], n[1]); break;
                case "anchor": rect.anchorMin = rect.anchorMax = new Vector2(n[0], n[1]); break;
                case "anchors": rect.anchorMin = new Vector2(n[0], n[1]); rect.anchorMax = new Vector2(n[2], n[3]); break;
                case "pivot": rect.pivot = new Vector2(n[0], n[1]); break;
                case "rot": rect.localRotation = Quaternion.Euler(0f, 0f, n[0]); break;
                case "order": go.GetComponent<Canvas>().sortingOrder = (int)n[0]; break;
                case "sprite": go.GetComponent<Image>().sprite = sprites[value]; break;
                case "type": go.GetComponent<Image>().type = Enum.Parse<Image.Type>(value); break;
                case "active": go.SetActive(bool.Parse(value)); break;
                case "disable": foreach (string type in value.Split(',')) ((Behaviour)go.GetComponent(ComponentType(type))).enabled = false; break;
                default: throw new FormatException("unknown property: " + key);
            }
        }

        public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().ToArray();

        /// <summary>
        /// Each name is built from the asset's own name directly under "assets/", so a prefab named
        /// Foo gives "assets/foo.prefab". Unity instead returns the lowercased project paths the
        /// assets had when the bundle was built, folders included.
        /// </summary>
        public string[] GetAllAssetNames() => _assets
            .Select(a => "assets/" + a.name.ToLowerInvariant() + (a is SpriteAtlas ? ".spriteatlas" : ".prefab")).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object asset in _assets) DestroyImmediate(asset);
            _assets = new List<Object>();
            s_loaded.Remove(this);
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in s_loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> m_sprites = new List<Sprite>();
        /// <summary>
        /// The tag can be set here, while Unity's SpriteAtlas.tag is read-only. The sprites sit in
        /// an internal list, with no GetSprite or GetSprites to read them.
        /// </summary>
        public string tag { get; set; }
    }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;

        /// <summary>The host's side: asks the listeners for the atlas with this tag, as Unity does for a sprite whose
        /// atlas is not loaded; returns what was registered, or null.</summary>
        public static SpriteAtlas RequestAtlas(string tag)
        {
            SpriteAtlas registered = null;
            atlasRequested?.Invoke(tag, atlas => registered = atlas);
            return registered;
        }
    }
}
