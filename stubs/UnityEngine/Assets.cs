// Stand-in for Unity's assets and components (UnityEngine.dll): Resources, AssetBundle, WWW (the asset server
// is a local folder), Caching, PlayerPrefs (a file), clips, materials, meshes, renderers, text and the camera.
// Sound and text are written to standard output, one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public class Texture : Object
    {
    }

    public class AudioClip : Object
    {
        // seconds, from a PCM WAV file's byte rate and size
        public float length;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetFloat(string property, float value) { properties[property] = value; }
        public void SetInt(string property, int value) { properties[property] = value; }
        public void SetColor(string property, Color value) { properties[property] = value; }
        public void SetTexture(string property, Texture value) { properties[property] = value; }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain fields, so reading vertices gives the mesh's own array, and changing an
        /// element changes the mesh; Unity's getter returns a copy instead.
        /// </summary>
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public Vector2[] uv2;
        public int[] triangles;
        public Bounds bounds;

        public void RecalculateBounds()
        {
            Vector3 min = vertices.Length > 0 ? vertices[0] : Vector3.zero, max = min;
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds { center = (min + max) * 0.5f, size = max - min };
        }

        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i + 1]] - vertices[triangles[i]], b = vertices[triangles[i + 2]] - vertices[triangles[i]];
                Vector3 n = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
                for (int k = 0; k < 3; k++) normals[triangles[i + k]] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                Vector3 n = normals[i];
                float length = (float)Math.Sqrt(n.x * n.x + n.y * n.y + n.z * n.z);
                if (length > 0) normals[i] = n * (1f / length);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public Material sharedMaterial;
        private bool ownMaterial;

        // as in Unity, the renderer gets its own copy of its material on first use
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        [SerializeField]
        private string shown = "";
        public Color color;

        public string text
        {
            get { return shown; }
            set
            {
                if (value != shown) Console.WriteLine("[text] " + gameObject.name + ": " + value);
                shown = value;
            }
        }
    }

    public class Camera : Behaviour
    {
        // the first camera on an active object
        public static Camera main
        {
            // Unity returns the first enabled camera tagged MainCamera. Here no tag or enabled
            // flag is checked, and cameras are tried in order of creation.
            get
            {
                foreach (GameObject go in Engine.objects)
                {
                    Camera c = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (c != null) return c;
                }
                return null;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public float volume = 1f;
        public bool loop;
        public AudioClip clip;
        private bool playing;

        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("[se] " + clip.name);
        }

        public void Play()
        {
            Console.WriteLine("[bgm] " + clip.name);
            playing = true;
        }

        public void Stop()
        {
            if (playing) Console.WriteLine("[stop] " + clip.name);
            playing = false;
        }
    }

    public static class Resources
    {
        // a prefab that the host registered, else a file under src/Assets/Resources (the setting UNITY_RESOURCES)
        public static Object Load(string path)
        {
            Object asset;
            if (Engine.Assets.TryGetValue(path, out asset)) return asset;
            string full = Path.Combine(Engine.Setting("UNITY_RESOURCES", "src/Assets/Resources"), path);
            string dir = Path.GetDirectoryName(full);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            return file == null ? null : LoadFile(file);
        }

        // nothing is kept between loads here, so nothing is left to unload
        public static void UnloadUnusedAssets()
        {
        }

        // a clip from .wav, a blank material from .mat, text from any other file
        internal static Object LoadFile(string file)
        {
            Object asset;
            switch (Path.GetExtension(file))
            {
            case ".wav":
                byte[] wav = File.ReadAllBytes(file);
                asset = new AudioClip { length = (wav.Length - 44) / (float)BitConverter.ToInt32(wav, 28) };
                break;
            case ".mat":
                asset = new Material();
                break;
            default:
                asset = new TextAsset { text = File.ReadAllText(file) };
                break;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }
    }

    public class AssetBundle : Object
    {
        private Dictionary<string, Object> assets;

        internal AssetBundle(Dictionary<string, Object> assets)
        {
            this.assets = assets;
        }

        // by file name without extension
        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset = null;
            if (assets != null) assets.TryGetValue(name, out asset);
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored: this bundle only forgets its table, and assets already
            // loaded from it stay usable, whereas Unity with true also destroys them.
            assets = null;
        }
    }

    public static class Caching
    {
        internal static readonly Dictionary<string, Dictionary<string, Object>> bundles = new Dictionary<string, Dictionary<string, Object>>();

        public static bool CleanCache()
        {
            bundles.Clear();
            return true;
        }
    }

    // the asset server is a local folder (the setting UNITY_ASSET_SERVER, src/AssetBundles by default):
    // the URL's last segment names the bundle's folder in it
    public class WWW : IDisposable
    {
        public AssetBundle assetBundle;

        public bool isDone
        {
            // Always true, because LoadFromCacheOrDownload reads the whole bundle before it
            // returns; Unity's WWW loads asynchronously.
            get { return true; }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            Dictionary<string, Object> assets;
            // Cached by URL alone, and the version is ignored; Unity uses the version to decide
            // whether the cached copy is current.
            if (!Caching.bundles.TryGetValue(url, out assets))
            {
                string folder = Path.Combine(Engine.Setting("UNITY_ASSET_SERVER", "src/AssetBundles"), url.Substring(url.LastIndexOf('/') + 1));
                if (!Directory.Exists(folder))
                {
                    Debug.LogError("cannot download " + url);
                    return new WWW();
                }
                assets = Directory.GetFiles(folder).Select(Resources.LoadFile).ToDictionary(a => a.name);
                Caching.bundles[url] = assets;
            }
            return new WWW { assetBundle = new AssetBundle(assets) };
        }

        public void Dispose()
        {
        }
    }

    // kept in a file (the setting UNITY_PREFS, PlayerPrefs.txt by default), a line "key=value" each
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> ints;

        private static string FilePath
        {
            get { return Engine.Setting("UNITY_PREFS", "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, int> Ints
        {
            get
            {
                if (ints != null) return ints;
                ints = new Dictionary<string, int>();
                if (!File.Exists(FilePath)) return ints;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] pair = line.Split('=');
                    if (pair.Length == 2) ints[pair[0]] = int.Parse(pair[1]);
                }
                return ints;
            }
        }

        public static int GetInt(string key)
        {
            int value;
            Ints.TryGetValue(key, out value);
            return value;
        }

        public static void SetInt(string key, int value)
        {
            // Held in memory until Save. Nothing is written when the program ends, whereas Unity
            // also saves PlayerPrefs on quit.
            Ints[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Ints.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
