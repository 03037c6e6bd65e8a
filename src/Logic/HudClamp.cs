using System;

namespace DemigodPanel.Logic
{
    // Keeps a HUD element, given its size and pivot, inside the screen. With no usable screen size
    // (width or height at most 1) the requested position is kept.
    public static class HudClamp
    {
        /// <summary>
        /// X is centred on zero, y runs up from zero. Example: hudWidth 1920, width 200, pivotX 0.5
        /// keep x within -860..860.
        /// </summary>
        public static void Clamp(float x, float y, float width, float height,
                                 float pivotX, float pivotY,
                                 float hudWidth, float hudHeight,
                                 out float cx, out float cy)
        {
            cx = x;
            cy = y;
            if (hudWidth <= 1f || hudHeight <= 1f) return;
            float lo = -hudWidth * 0.5f + pivotX * width;
            float hi = hudWidth * 0.5f - (1f - pivotX) * width;
            // An element wider or taller than the screen pins to the low edge.
            cx = hi < lo ? lo : Math.Max(lo, Math.Min(hi, x));
            float minY = pivotY * height;
            float maxY = hudHeight - (1f - pivotY) * height;
            cy = maxY < minY ? minY : Math.Max(minY, Math.Min(maxY, y));
        }
    }
}
