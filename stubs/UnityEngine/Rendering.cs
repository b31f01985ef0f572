// Plain stand-in for the Unity engine (not Unity's code): renderers, sprites, textures and materials, as state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;

        internal Texture2D() : this(100, 100) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        /// <summary>
        /// Unlike Unity, which copies pixels from the active render target into the texture, this
        /// stub's body is empty, so the texture is left unchanged.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Unlike Unity, which returns the texture encoded as PNG bytes, this stub always returns
        /// an empty array.
        /// </summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class RenderTexture : Texture
    {
        public int depth;

        public static RenderTexture active { get; set; }

        internal RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null when no shader has the given name, but this stub always returns a new
        /// Shader carrying that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public class Sprite : Object
    {
        Texture2D textureValue;
        Rect rectValue;
        Vector2 pivotValue;
        float pixelsPerUnitValue;

        // A placeholder sprite: 100 x 100 pixels at 100 pixels per unit, pivot in the middle.
        internal Sprite() : this(null, new Rect(0f, 0f, 100f, 100f), new Vector2(50f, 50f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivotPixels, float pixelsPerUnit)
        {
            textureValue = texture;
            rectValue = rect;
            pivotValue = pivotPixels;
            pixelsPerUnitValue = pixelsPerUnit;
        }

        // pivot is normalized (0..1) as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public Texture2D texture { get { return textureValue; } }
        public Rect rect { get { return rectValue; } }
        public Vector2 pivot { get { return pivotValue; } }
        public float pixelsPerUnit { get { return pixelsPerUnitValue; } }

        // Local bounds, in units, around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rectValue.width, rectValue.height) / pixelsPerUnitValue;
                Vector2 center = (new Vector2(rectValue.width / 2f, rectValue.height / 2f) - pivotValue) / pixelsPerUnitValue;
                return new Bounds(center, size);
            }
        }
    }

    public class Renderer : Behaviour
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material sharedMaterial;

        /// <summary>
        /// Unity's getter hands back a per-renderer copy of the shared material, but this stub
        /// returns sharedMaterial itself, so edits reach every renderer sharing it; when there is
        /// none, it first stores a blank Material.
        /// </summary>
        public Material material
        {
            get
            {
                if (sharedMaterial == null) sharedMaterial = new Material();
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        // World box: the local box scaled, rotated and moved by the transform.
        public virtual Bounds bounds { get { return WorldBounds(new Bounds(Vector3.zero, Vector3.zero)); } }

        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds result = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(transform.TransformPoint(corner));
            }
            return result;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get { return sprite != null ? WorldBounds(sprite.bounds) : base.bounds; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public List<Vector3> positions = new List<Vector3>();
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool loop;

        public int positionCount
        {
            get { return positions.Count; }
            set
            {
                while (positions.Count < value) positions.Add(Vector3.zero);
                if (positions.Count > value) positions.RemoveRange(value, positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < this.positions.Count; i++) this.positions[i] = positions[i];
        }
    }
}
