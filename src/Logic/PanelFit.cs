namespace DemigodPanel.Logic
{
    /// <summary>
    /// Fitting the panel in the game: the automatic scale from the design size, clamped, times the
    /// user's scale, and never more than what shows the panel whole.
    ///
    /// Pure; no UnityEngine.
    /// </summary>
    public static class PanelFit
    {
        /// <summary>The 1920×1080 the panel is authored against.</summary>
        public const float DesignWidth = 1920f;
        /// <summary>
        /// Design size used to derive the automatic scale; a 3840×2160 canvas gives 2.0 on both
        /// axes.
        /// </summary>
        public const float DesignHeight = 1080f;

        /// <summary>
        /// The clamp on the automatic scale alone; the setting multiplies on past it rather than
        /// clamping the product.
        /// </summary>
        public const float MinFit = 0.5f;
        /// <summary>
        /// With MaxFit 2 and a user scale of 1.5 the request can reach 3, but it is still capped by
        /// the fit below.
        /// </summary>
        public const float MaxFit = 2f;

        /// <summary>
        /// Margin that keeps the panel clear of the viewport rather than edge to edge.
        /// </summary>
        private const float Fill = 0.97f;

        /// <summary>
        /// <paramref name="canvasWidth"/>/<paramref name="canvasHeight"/> are the canvas dimensions;
        /// <paramref name="panelWidth"/>/<paramref name="panelHeight"/> the panel's real size. Any
        /// degenerate input leaves <paramref name="userScale"/> × 1 rather than a collapsed window.
        /// </summary>
        public static float Scale(float canvasWidth, float canvasHeight,
            float panelWidth, float panelHeight, float userScale)
        {
            // A zero or negative user setting would shrink or flip the panel, so it is treated as
            // 1.
            if (userScale <= 0f) userScale = 1f;
            // Zero canvas or panel sizes would divide by zero below; the user scale alone is
            // returned instead.
            if (canvasWidth <= 0f || canvasHeight <= 0f || panelWidth <= 0f || panelHeight <= 0f)
                return userScale;

            float widthScale = canvasWidth / DesignWidth;
            float heightScale = canvasHeight / DesignHeight;
            // The smaller axis ratio keeps the whole design area on screen: 2560×1080 gives
            // min(1.333, 1.0) = 1.0.
            float minimizedScale = widthScale < heightScale ? widthScale : heightScale;
            if (minimizedScale < MinFit) minimizedScale = MinFit;
            else if (minimizedScale > MaxFit) minimizedScale = MaxFit;

            // The user setting multiplies after the clamp, so it can push the result below MinFit
            // or above MaxFit.
            float requested = minimizedScale * userScale;
            // Fit scales say how far the panel can grow and still show whole with 3% spare: an 800
            // px panel on a 1080 canvas fits up to 1080×0.97/800 ≈ 1.31.
            float fitWidthScale = canvasWidth * Fill / panelWidth;
            float fitHeightScale = canvasHeight * Fill / panelHeight;
            float fitScale = fitWidthScale < fitHeightScale ? fitWidthScale : fitHeightScale;

            // The fit wins over the request, so a large user scale never pushes the panel past the
            // screen.
            return requested < fitScale ? requested : fitScale;
        }
    }
}
