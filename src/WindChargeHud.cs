using UnityEngine;

namespace CalvoDex;

// Bottom-center charge bar for the staff-free wind impulse. Only drawn while charging.
internal sealed class WindChargeHud : MonoBehaviour
{
    // Reference values at a normalized 1080p scale; the scale follows the current resolution.
    private const float BaseWidth = 260f;
    private const float BaseHeight = 10f;
    private const float BaseBottom = 220f;

    /// <summary>
    /// Draws only during Repaint events, which avoids drawing again on the layout and input events
    /// OnGUI also receives.
    /// </summary>
    private void OnGUI()
    {
        if (CalvoDexPlugin.IsHeadless) return;
        if (Event.current == null || Event.current.type != EventType.Repaint) return;
        if (!StaffFreeWindImpulse.IsCharging) return;

        // The scale is clamped so the bar stays readable on small screens and does not grow too
        // large on tall ones.
        float scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2f);
        float width = BaseWidth * scale;
        float height = BaseHeight * scale;
        float x = (Screen.width - width) * 0.5f;
        float y = Screen.height - BaseBottom * scale;

        DrawRect(new Rect(x, y, width, height), new Color(0.03f, 0.04f, 0.06f, 0.82f));
        DrawRect(new Rect(x, y, width, 1f * scale), new Color(0.35f, 0.45f, 0.55f, 0.55f));
        DrawRect(new Rect(x, y, width * StaffFreeWindImpulse.ChargeFraction, height), new Color(0.55f, 0.88f, 1f, 0.92f));

        // Tick where the ring's cap sits, so "bar full" reads as "mana is now wasted past here".
        float capFraction = StaffFreeWindImpulse.LimitFraction;
        DrawRect(new Rect(x + width * capFraction - 1f * scale, y - 2f * scale, 2f * scale, height + 4f * scale),
            new Color(1f, 0.82f, 0.3f, 0.95f));

        // Tick marks every x1 of multiplier up to the 5x ceiling.
        for (int i = 1; i < 4; i++)
        {
            // Fractions 0.25, 0.5 and 0.75 mark the multipliers x2, x3 and x4.
            float fraction = i / 4f;
            DrawRect(new Rect(x + width * fraction - 1f * scale, y, 1f * scale, height),
                new Color(0.04f, 0.06f, 0.08f, 0.55f));
        }
    }

    /// <summary>
    /// The previous GUI.color is restored, so other OnGUI drawing keeps its own tint.
    /// </summary>
    private static void DrawRect(Rect rect, Color color)
    {
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previous;
    }
}
