using System;

namespace DemigodPanel.Logic
{
    /// <summary>
    /// Keeps a panel from coming to rest somewhere it can never be reached. This pure copy keeps
    /// the panel within the screen; the widget applies the result.
    /// </summary>
    public static class HudClamp
    {
        /// <summary>
        /// The position a panel clamped into a screen of the given size. An empty or unmeasured
        /// screen returns the position unchanged, since there is no usable bound to apply.
        /// X is measured from the screen's centre and Y from its bottom, with the pivot as for
        /// <c>RectTransform.pivot</c>.
        /// </summary>
        public static void Clamp(
            float x, float y, float width, float height,
            float pivotX, float pivotY,
            float hudWidth, float hudHeight,
            out float cx, out float cy)
        {
            cx = x;
            cy = y;
            // A screen one unit wide or narrower also counts as unmeasured, not only zero.
            if (hudWidth <= 1f || hudHeight <= 1f)
                return;

            float minX = -hudWidth * 0.5f + pivotX * width;
            float maxX = hudWidth * 0.5f - (1f - pivotX) * width;
            // When the panel is wider than the screen, max falls below min and the panel is pinned
            // to min, so its left edge stays in reach. For example, with a screen 800 wide, a
            // panel 200 wide and pivot 0.5, x lies in -300..300.
            cx = maxX < minX ? minX : Math.Max(minX, Math.Min(maxX, x));

            float minY = pivotY * height;
            float maxY = hudHeight - (1f - pivotY) * height;
            // Height works the same way, measured from the bottom. With a screen 600 high, a panel
            // 100 high and pivot 0, y lies in 0..500.
            cy = maxY < minY ? minY : Math.Max(minY, Math.Min(maxY, y));
        }
    }
}
