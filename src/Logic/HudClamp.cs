using System;

namespace DemigodPanel.Logic
{
    // Keeps a HUD element, given its size and pivot, inside the screen. With no usable screen size
    // (width or height at most 1) the requested position is kept.
    /// <summary>
    /// Keeps a panel from coming to rest somewhere it can never be reached. This pure copy keeps
    /// the panel within the screen; the widget applies the result.
    /// </summary>
    public static class HudClamp
    {
        /// <summary>
        /// X is centred on zero, y runs up from zero. Example: hudWidth 1920, width 200, pivotX 0.5
        /// keep x within -860..860.
        /// X is measured from the screen's centre and Y from its bottom, with the pivot as for
        /// <c>RectTransform.pivot</c>.
        /// </summary>
        public static void Clamp(float x, float y, float width, float height,
                                 float pivotX, float pivotY,
                                 float hudWidth, float hudHeight,
                                 out float cx, out float cy)
        {
            cx = x;
            cy = y;
            // A screen one unit wide or narrower also counts as unmeasured, not only zero.
            if (hudWidth <= 1f || hudHeight <= 1f) return;
            float lo = -hudWidth * 0.5f + pivotX * width;
            float hi = hudWidth * 0.5f - (1f - pivotX) * width;
            // An element wider or taller than the screen pins to the low edge.
            // For example, with a screen 800 wide, a panel 200 wide and pivot 0.5, x lies in -300..300.
            cx = hi < lo ? lo : Math.Max(lo, Math.Min(hi, x));
            // Height works the same way, measured from the bottom. With a screen 600 high, a panel
            // 100 high and pivot 0, y lies in 0..500.
            float minY = pivotY * height;
            float maxY = hudHeight - (1f - pivotY) * height;
            cy = maxY < minY ? minY : Math.Max(minY, Math.Min(maxY, y));
        }
    }
}
