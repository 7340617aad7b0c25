using System.Collections.Generic;
using UnityEngine;

namespace CalvoDex;

// Element icons drawn at runtime as round discs: a colored beveled disc with
// a white glyph on it. Each icon is built procedurally (Texture2D + Sprite),
// no art asset to ship. Glyphs: a zigzag bolt, a cracked stone outline, a
// hollow flame, a cluster of poison bubbles, a six-armed snowflake.
internal static class ElementIcons
{
    /// <summary>
    /// Icons are square textures of this many pixels per side; a 128 side gives 16384 pixels per
    /// build.
    /// </summary>
    private const int Size = 128;
    private static Sprite _hub;
    private static readonly Dictionary<Element, Sprite> Cache = new Dictionary<Element, Sprite>();

    internal static Sprite Get(Element element)
    {
        // A cached sprite that Unity has destroyed compares equal to null, so it is rebuilt
        // instead of being returned.
        if (Cache.TryGetValue(element, out Sprite cached) && cached != null)
        {
            return cached;
        }

        // The tint is read once at build time, so a later change to an element's colour only shows
        // after the cache entry is replaced.
        Sprite built = Build(element, ElementRegistry.Get(element).Tint);
        Cache[element] = built;
        return built;
    }

    // plain fallback disc for the wheel hub
    internal static Sprite Hub()
    {
        if (_hub != null)
        {
            return _hub;
        }

        // The element argument has no effect here because the glyph is turned off; the dark tint
        // gives a neutral disc.
        _hub = Build(Element.Lightning, new Color(0.1f, 0.11f, 0.14f), false);
        _hub.name = "Obdator_ElementHub";
        return _hub;
    }

    private static Sprite Build(Element element, Color tint, bool drawGlyph = true)
    {
        var px = new Color32[Size * Size];
        // Centre of the pixel grid, 63.5 for a 128 side, so the disc is symmetric across both
        // axes.
        float center = (Size - 1) / 2f;
        // A radius of 0.46 of the side (about 58.9 px) leaves a transparent margin for the soft
        // edge.
        float radius = Size * 0.46f;

        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                float dx = x - center;
                float dy = y - center;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                // anti-aliased circle edge
                float alpha = Mathf.Clamp01((radius - dist) / 2f);
                // Pixels outside the disc stay at the zeroed default, which is fully transparent.
                if (alpha <= 0f)
                {
                    continue;
                }

                // bevel : brighter toward the rim
                float bevel = Mathf.Lerp(0.55f, 1.05f, dist / radius);
                // The bevel runs from 0.55 at the centre to 1.05 at the rim, so rim channels can
                // go slightly past 1 before the Color32 conversion clamps them.
                Color c = tint * bevel;
                // The disc body is slightly see-through, while glyph pixels keep the full edge
                // alpha.
                float a = alpha * 0.92f;

                if (drawGlyph)
                {
                    // Glyph coordinates are normalised to 0..1 so the shapes do not depend on
                    // Size.
                    float u = x / (float)(Size - 1);
                    float v = y / (float)(Size - 1);
                    if (InGlyph(element, u, v))
                    {
                        c = Color.white;
                        a = alpha;
                    }
                }

                // Row-major with y = 0 as the bottom row, which matches Texture2D, so v = 0 is the
                // bottom of the glyph.
                px[y * Size + x] = new Color(c.r, c.g, c.b, a);
            }
        }

        var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        tex.SetPixels32(px);
        // Apply uploads the pixels to the GPU; without it the sprite would show uninitialised
        // texture data.
        tex.Apply();

        var sprite = Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f));
        sprite.name = "Obdator_ElementIcon_" + element;
        return sprite;
    }

    // normalized glyph coordinates: v=0 bottom, v=1 top
    private static bool InGlyph(Element element, float x, float y)
    {
        // Thresholds are stroke half-widths in normalised units; 0.045 is about 5.7 px at Size
        // 128.
        switch (element)
        {
            case Element.Lightning:
                // a three-segment zigzag bolt
                return DistanceToSegment(x, y, 0.58f, 0.84f, 0.4f, 0.54f) < 0.045f
                    || DistanceToSegment(x, y, 0.4f, 0.54f, 0.6f, 0.5f) < 0.045f
                    || DistanceToSegment(x, y, 0.6f, 0.5f, 0.42f, 0.16f) < 0.045f;
            case Element.Rock:
                // a pentagon stone outline with a crack across it
                return DistanceToSegment(x, y, 0.5f, 0.82f, 0.24f, 0.62f) < 0.035f
                    || DistanceToSegment(x, y, 0.24f, 0.62f, 0.32f, 0.3f) < 0.035f
                    || DistanceToSegment(x, y, 0.32f, 0.3f, 0.68f, 0.3f) < 0.035f
                    || DistanceToSegment(x, y, 0.68f, 0.3f, 0.76f, 0.62f) < 0.035f
                    || DistanceToSegment(x, y, 0.76f, 0.62f, 0.5f, 0.82f) < 0.035f
                    || DistanceToSegment(x, y, 0.38f, 0.58f, 0.62f, 0.46f) < 0.025f;
            case Element.Fire:
                // a flame : a tall triangle with a hollow inner tongue
                return InTriangle(x, y, 0.5f, 0.86f, 0.28f, 0.34f, 0.72f, 0.34f)
                    && !InTriangle(x, y, 0.5f, 0.62f, 0.42f, 0.28f, 0.58f, 0.28f);
            case Element.Poison:
                // a large bubble, a smaller one above, two small side bubbles
                return InCircle(x, y, 0.5f, 0.38f, 0.17f)
                    || InCircle(x, y, 0.5f, 0.64f, 0.09f)
                    || InCircle(x, y, 0.33f, 0.72f, 0.055f)
                    || InCircle(x, y, 0.67f, 0.72f, 0.055f);
            case Element.Ice:
                // a six-armed snowflake
                return DistanceToSegment(x, y, 0.5f, 0.16f, 0.5f, 0.84f) < 0.035f
                    || DistanceToSegment(x, y, 0.3f, 0.28f, 0.7f, 0.72f) < 0.035f
                    || DistanceToSegment(x, y, 0.7f, 0.28f, 0.3f, 0.72f) < 0.035f;
            default:
                // Unknown elements draw no glyph and leave a plain disc.
                return false;
        }
    }

    // distance from (px, py) to the segment (ax, ay)-(bx, by)
    private static float DistanceToSegment(float px, float py, float ax, float ay, float bx, float by)
    {
        float vx = bx - ax, vy = by - ay;
        float wx = px - ax, wy = py - ay;
        float lenSq = vx * vx + vy * vy;
        // The projection is clamped to the segment's ends; a zero-length segment measures to point
        // A so there is no division by zero.
        float t = lenSq <= 0f ? 0f : Mathf.Clamp01((wx * vx + wy * vy) / lenSq);
        float dx = wx - vx * t, dy = wy - vy * t;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    private static bool InCircle(float px, float py, float cx, float cy, float radius)
    {
        float dx = px - cx, dy = py - cy;
        return dx * dx + dy * dy <= radius * radius;
    }

    private static bool InTriangle(float px, float py, float ax, float ay, float bx, float by, float cx, float cy)
    {
        float d1 = Sign(px, py, ax, ay, bx, by);
        float d2 = Sign(px, py, bx, by, cx, cy);
        float d3 = Sign(px, py, cx, cy, ax, ay);
        bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
        bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;
        // A point lies inside when all three edge signs agree, in either winding; points on an
        // edge count as inside.
        return !(hasNeg && hasPos);
    }

    private static float Sign(float px, float py, float ax, float ay, float bx, float by)
    {
        // Twice the signed area of the triangle formed by the point and edge A-B; the sign tells
        // which side of the line the point is on.
        return (px - bx) * (ay - by) - (ax - bx) * (py - by);
    }
}
