// Stand-in for the engine's rendering types (UnityEngine): they hold the values set on them and
// draw nothing. Also the camera, the sorting layers and the layer masks.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum ForceMode2D { Force, Impulse }

    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        Color[] pixels;
        /// <summary>
        /// Format and mipChain are ignored and the size is not kept, unlike Unity, where a texture
        /// keeps its width, height and format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
            => pixels = new Color[width * height];
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>Would upload the pixels to the graphics card; there is none.</summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with that name; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID, sortingOrder;
        public Material material;
        /// <summary>
        /// Both names share one field, so no copy is made; in Unity, reading material gives the
        /// renderer its own copy of the shared one.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool loop, useWorldSpace;
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1f, endWidth = 1f;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f, aspect = 16f / 9f;
        /// <summary>The first camera in the scene.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public struct SortingLayer
    {
        // The game's layers, drawn in this order: the last is drawn on top.
        public static readonly SortingLayer[] layers =
        {
            new SortingLayer { name = "Default", id = 0, value = 0 },
            new SortingLayer { name = "Background", id = 11, value = 1 },
            new SortingLayer { name = "MapParticle", id = 22, value = 2 },
            new SortingLayer { name = "Front", id = 33, value = 3 },
        };
        public string name { get; private set; }
        public int id { get; private set; }
        public int value { get; private set; }

        public static int NameToID(string name) => layers.FirstOrDefault(l => l.name == name).id;
        public static string IDToName(int id) => layers.FirstOrDefault(l => l.id == id).name;
    }

    public static class LayerMask
    {
        // The game's object layers by number; an object's layer is its index here.
        internal static readonly string[] names = { "Default", "TransparentFX", "IgnoreRaycast", "", "Water", "UI", "", "", "Player", "Projectile" };

        public static int GetMask(params string[] layerNames)
            => layerNames.Select(n => Array.IndexOf(names, n)).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float planeDistance;
        public int sortingLayerID, sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}
