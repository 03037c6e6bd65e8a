using System;
using DemigodPanel.Logic;
using Xunit;

namespace DemigodPanel.Tests
{
    // Where the panel and bars sit, how big the panel draws, and when a tab or the rows rebuild.
    public class LogicPanelTests
    {
        [Theory]
        [InlineData(1000f, 1000f, 200f, 100f, 800f, 300f, 500f)]
        [InlineData(-1000f, -5f, 200f, 100f, 800f, -300f, 0f)]
        [InlineData(0f, 0f, 1000f, 900f, 800f, 100f, 0f)]        // an oversized panel is pinned to the low edge
        [InlineData(5000f, -70f, 200f, 100f, 1f, 5000f, -70f)]   // an unmeasured screen leaves the position
        public void ClampKeepsThePanelOnScreen(float x, float y, float w, float h, float screenWidth, float cx, float cy)
        {
            HudClamp.Clamp(x, y, w, h, 0.5f, 0f, screenWidth, 600f, out var rx, out var ry);
            Assert.Equal((cx, cy), (rx, ry));
        }

        [Theory]
        [InlineData(3840f, 2160f, 800f, 600f, 1.5f, 3f)]        // auto 2 times the user's 1.5
        [InlineData(1920f, 1080f, 800f, 1000f, 1.5f, 1.0476f)]  // the fit caps the request
        [InlineData(640f, 360f, 100f, 100f, 1f, 0.5f)]          // the auto scale's floor
        [InlineData(1920f, 1080f, 800f, 600f, 0f, 1f)]          // no user scale reads as 1
        [InlineData(0f, 1080f, 800f, 600f, 1.25f, 1.25f)]       // unmeasured canvas
        public void PanelScaleIsAutoTimesUserCappedByTheFit(float cw, float ch, float pw, float ph, float user, float scale)
            => Assert.Equal(scale, PanelFit.Scale(cw, ch, pw, ph, user), 3);

        [Fact]
        public void TabRebuildsOnlyWhenItsGodOrVersionMoves()
        {
            var stamps = new TabStamps(2);
            var god = new object();
            Assert.True(stamps.Take(0, god, 0));
            Assert.False(stamps.Take(0, god, 0));
            Assert.True(stamps.Take(1, god, 0));
            Assert.True(stamps.Take(0, god, 1));
            Assert.True(stamps.Take(0, new object(), 1));
            stamps.Forget(0);
            Assert.True(stamps.Take(0, null, 0));
        }

        [Fact]
        public void RowsNeedARefitWhenTheirShapeChanges()
        {
            var shown = new[] { typeof(int), typeof(string) };
            Assert.True(RowLayout.Same(shown, new[] { typeof(int), typeof(string) }));
            Assert.False(RowLayout.Same(shown, new[] { typeof(string), typeof(int) }));
            Assert.False(RowLayout.Same(shown, new[] { typeof(int) }));
            Assert.False(RowLayout.Same(Array.Empty<Type>(), Array.Empty<Type>()));
        }

        [Theory]
        [InlineData(6, 6, 1, 32L)]
        [InlineData(8, 8, 4, 32L + 8 + 8 + 8)]
        public void PortraitSizeSumsDxt1BlocksOverMips(int w, int h, int mips, long bytes)
            => Assert.Equal(bytes, PortraitFile.Dxt1Bytes(w, h, mips));
    }
}
