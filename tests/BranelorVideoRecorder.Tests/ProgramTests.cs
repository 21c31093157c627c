/*
 * Renders the disconnect SVG resource to bitmaps and checks size and colour replacement. A zero
 * width or height comes out as one pixel in that dimension. ReplaceColor affects every later
 * render of the same graphic object.
 */
using System.Drawing;
using Branelor.VideoRecorder.Controls;
using Branelor.VideoRecorder.Properties;
using Xunit;

namespace BranelorVideoRecorder.Tests
{
    public class ProgramTests
    {
        [Theory]
        [InlineData(64, 48, 64, 48)]
        [InlineData(0, 40, 1, 40)]
        [InlineData(30, 0, 30, 1)]
        public void DisconnectPictureIsDrawnAtTheAskedSize(int width, int height, int expectedWidth, int expectedHeight)
        {
            using (Bitmap bitmap = new SvgGraphic(Resources.VideoControl_Disconnect).GetBitmap(width, height))
            {
                Assert.Equal(new Size(expectedWidth, expectedHeight), bitmap.Size);
            }
        }

        [Fact]
        public void ReplaceColorChangesTheDrawnColour()
        {
            var graphic = new SvgGraphic(Resources.VideoControl_Disconnect);
            using (Bitmap bitmap = graphic.GetBitmap(64, 48))
            {
                // The centre pixel (32, 24) of a 64×48 render is gray before the replacement and
                // red after it.
                Assert.Equal(Color.Gray.ToArgb(), bitmap.GetPixel(32, 24).ToArgb());
            }

            graphic.ReplaceColor(Color.Gray, Color.Red);
            using (Bitmap bitmap = graphic.GetBitmap(64, 48))
            {
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(32, 24).ToArgb());
            }
        }
    }
}
