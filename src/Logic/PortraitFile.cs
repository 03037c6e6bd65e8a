namespace DemigodPanel.Logic
{
    /// <summary>
    /// The .dds portrait's file-size arithmetic. Pure.
    /// </summary>
    public static class PortraitFile
    {
        /// <summary>
        /// Sum of the 8-byte-per-block DXT1 sizes over <paramref name="mips"/> levels, each edge
        /// halving down to at least 1.
        /// </summary>
        public static long Dxt1Bytes(int width, int height, int mips)
        {
            // A zero or negative mip count skips the loop and gives 0 bytes.
            long total = 0;
            for (int i = 0; i < mips; i++)
            {
                // Edges round up to whole 4×4 blocks: a 6×6 level is 2×2 blocks, 32 bytes. The
                // cast to long before multiplying keeps large sizes from overflowing int.
                total += (long)((width + 3) / 4) * ((height + 3) / 4) * 8;
                // Each edge halves but stops at 1, so a 4×1 chain goes 4×1, 2×1, 1×1, each still
                // one 8-byte block.
                width = width > 1 ? width / 2 : 1;
                height = height > 1 ? height / 2 : 1;
            }
            return total;
        }
    }
}
