/*
 * The DownloadProgress control drawn to a bitmap (the share of the bar in its colour for a value,
 * in continuous and block style, values clamped to the range, and painted by a parent that draws
 * on after it), and PictureService with an HttpClient handed in that answers on this machine.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AllaVia.Services;
using AllaVia.UI.Components;
using Xunit;

namespace AllaVia.Tests
{
    public class ComponentTests
    {
        static readonly Color Bar = Color.FromArgb(60, 215, 65);

        // The columns of the bar's middle row drawn in the bar colour
        static bool[] Filled(DownloadProgress bar)
        {
            using (var bitmap = new Bitmap(bar.Width, bar.Height))
            {
                bar.DrawToBitmap(bitmap, new Rectangle(0, 0, bar.Width, bar.Height));
                var filled = new bool[bar.Width];
                for (int x = 0; x < bar.Width; x++)
                    filled[x] = bitmap.GetPixel(x, bar.Height / 2).ToArgb() == Bar.ToArgb();
                return filled;
            }
        }

        [Fact]
        public void DownloadProgressFillsItsShareOfTheWidthInTheBarColour()
        {
            using (var bar = new DownloadProgress { Size = new Size(300, 42), Style = ProgressBarStyle.Continuous, Minimum = 20, Maximum = 120 })
            {
                bar.Value = 60;
                var filled = Filled(bar);
                Assert.True(filled[1] && filled[118], "40% of 300 columns is filled");
                Assert.False(filled[121] || filled[200]);

                bar.Value = 500;
                Assert.Equal(120, bar.Value);
                Assert.True(Filled(bar)[297]);
                bar.Value = 0;
                Assert.Equal(20, bar.Value);
                Assert.DoesNotContain(true, Filled(bar));

                // Blocks of 15 columns from column 4, every 19 columns, while the next block would
                // start within the filled 150: the seventh, at 118, is the last
                bar.Style = ProgressBarStyle.Blocks;
                bar.Value = 70;
                filled = Filled(bar);
                Assert.True(filled[4] && filled[18] && filled[23] && filled[118] && filled[132]);
                Assert.False(filled[3] || filled[19] || filled[22] || filled[133] || filled[137]);

                // A parent drawing the bar into its own picture draws on after it
                using (var bitmap = new Bitmap(bar.Width, bar.Height))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    new Host().PaintWith(bar, graphics);
                    Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                }
            }
        }

        class Host : Control
        {
            public void PaintWith(Control child, Graphics graphics)
            {
                InvokePaint(child, new PaintEventArgs(graphics, child.ClientRectangle));
                graphics.FillRectangle(Brushes.Red, 0, 0, 1, 1);
            }
        }

        class LocalAnswer : HttpMessageHandler
        {
            public HttpRequestMessage Request;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }) });
            }
        }

        [Fact]
        public void PictureServiceReturnsTheBodyOfTheClientsAnswer()
        {
            var handler = new LocalAnswer();
            using (var stream = new PictureService(new HttpClient(handler)).GetCatPictureAsync().GetAwaiter().GetResult())
            {
                var body = new MemoryStream();
                stream.CopyTo(body);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, body.ToArray());
            }
            Assert.Equal(HttpMethod.Get, handler.Request.Method);
        }
    }
}
