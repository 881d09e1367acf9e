// Part of the plain Unity stand-in: stands in for UnityEngine.Sprite (a full-rect quad) and UnityEngine.U2D.SpriteAtlas.
using System;

namespace UnityEngine
{
    // A placeholder sprite asset sets rect, pivot (pixels), pixelsPerUnit and textureWidth/textureHeight;
    // its texture is then a blank Texture2D of that size, made on first use. The loader may instead
    // give "texture" (a texture asset path) through the private setter.
    public sealed class Sprite : Object
    {
        Texture2D _texture;
        Rect _rect;
        Vector2 _pivot;
        bool _rectSet, _pivotSet;
        int _textureWidth, _textureHeight;

        internal Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                _texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }

        public float pixelsPerUnit { get; set; } = 100f;

        public int textureWidth { get => _texture != null ? _texture.width : _textureWidth; set => _textureWidth = value; }
        public int textureHeight { get => _texture != null ? _texture.height : _textureHeight; set => _textureHeight = value; }

        public Rect rect
        {
            get => _rectSet ? _rect : new Rect(0f, 0f, textureWidth, textureHeight);
            set { _rect = value; _rectSet = true; }
        }

        public Vector2 pivot
        {
            get { if (_pivotSet) return _pivot; var r = rect; return new Vector2(r.width * 0.5f, r.height * 0.5f); }
            set { _pivot = value; _pivotSet = true; }
        }

        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    int w = _textureWidth, h = _textureHeight;
                    if (w <= 0 && _rectSet) w = (int)Math.Ceiling(_rect.x + _rect.width);
                    if (h <= 0 && _rectSet) h = (int)Math.Ceiling(_rect.y + _rect.height);
                    _texture = new Texture2D(w, h) { name = name };
                }
                return _texture;
            }
            private set => _texture = value;
        }

        // Full-rect sprites: the texture rect is the sprite rect, with no offset.
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => new Vector2(0f, 0f);

        public Bounds bounds
        {
            get
            {
                var r = rect;
                var p = pivot;
                var ppu = pixelsPerUnit;
                return new Bounds(new Vector3((r.width * 0.5f - p.x) / ppu, (r.height * 0.5f - p.y) / ppu, 0f),
                    new Vector3(r.width / ppu, r.height / ppu, 0.2f));
            }
        }

        // Corners in units relative to the pivot: top-left, top-right, bottom-left, bottom-right.
        public Vector2[] vertices
        {
            get
            {
                var r = rect;
                var p = pivot;
                var ppu = pixelsPerUnit;
                float l = -p.x / ppu, right = (r.width - p.x) / ppu, b = -p.y / ppu, t = (r.height - p.y) / ppu;
                return new[] { new Vector2(l, t), new Vector2(right, t), new Vector2(l, b), new Vector2(right, b) };
            }
        }

        // Two triangles, clockwise seen from -z (Unity's front face).
        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 1, 3 };

        public Vector2[] uv
        {
            get
            {
                var r = textureRect;
                var tex = texture;
                float w = tex.width, h = tex.height;
                float l = r.x / w, right = (r.x + r.width) / w, b = r.y / h, t = (r.y + r.height) / h;
                return new[] { new Vector2(l, t), new Vector2(right, t), new Vector2(l, b), new Vector2(right, b) };
            }
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public SpriteAtlas() { }
    }
}
