/*
 * Exercises MainForm without showing it: each test gets a fresh form and temporary directory,
 * writes small WAV files through the WavLoaderTests helpers, and checks what the form loads into
 * its preview, scroll bar and overview, and what SaveMerged writes. Mouse input reaches the
 * preview by invoking protected Control handlers through reflection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AudioCompareMerge.Tests
{
    public class MainFormTests : IDisposable
    {
        private string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private MainForm m_form = new MainForm();

        public void Dispose()
        {
            this.m_form.Close();
            this.m_form.Dispose();
            Directory.Delete(this.m_dir, true);
        }

        private string File1
        {
            get { return Path.Combine(this.m_dir, "1.wav"); }
        }

        private string File2
        {
            get { return Path.Combine(this.m_dir, "2.wav"); }
        }

        /// <summary>Opens a file that is no WAV file, then track 1 (0, 1, 2, ...) and track 2 (6400, 6401, ...).</summary>
        private int OpenTwo()
        {
            string other = Path.Combine(this.m_dir, "other.wav");
            File.WriteAllBytes(other, new byte[64]);
            WavLoaderTests.Write(this.File1, 8000, 1, WavLoaderTests.Ramp(3000, 0));
            WavLoaderTests.Write(this.File2, 8000, 2, WavLoaderTests.Ramp(3000, 6400));
            // The 64 zero bytes are refused, so File1 and File2 become tracks 1 and 2 and only the
            // other file's name comes back.
            Assert.Equal(other + "\n", this.m_form.Open(new string[] { other, this.File1, this.File2 }));
            return this.m_form.m_preview.ClientSize.Width;
        }

        private void Mouse(string method, MouseButtons button, int x)
        {
            // OnMouseDown and OnMouseMove are protected on Control, hence reflection; each event
            // is one click at height 10.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(this.m_form.m_preview, new object[] { new MouseEventArgs(button, 1, x, 10, 0) });
        }

        [Fact]
        public void OpenSkipsOtherFilesAndLoadsTracksInOrder()
        {
            int width = this.OpenTwo();
            Assert.True(width > 100);
            // Each row holds one sample per pixel column from frame 0, since scroll position and
            // shifts are zero.
            Assert.Equal(WavLoaderTests.Ramp(width, 0).Select(s => (int)s), this.m_form.m_preview.m_samples[0]);
            Assert.Equal(WavLoaderTests.Ramp(width, 6400).Select(s => (int)s), this.m_form.m_preview.m_samples[1]);
            Assert.Null(this.m_form.m_preview.m_samples[2]);
            // Both files hold 3000 frames, so the scroll range is 3000.
            Assert.Equal(3000, this.m_form.m_scrollBar.Maximum);
        }

        [Fact]
        public void ShiftReloadsTrackTwoFromShiftedPosition()
        {
            this.OpenTwo();
            this.m_form.m_shift1.Value = 5;
            Assert.Equal(6405, this.m_form.m_preview.m_samples[1][0]);
            Assert.Equal(0, this.m_form.m_preview.m_samples[0][0]);
        }

        [Fact]
        public void DragScrollsAndStopsAtStart()
        {
            this.OpenTwo();
            this.Mouse("OnMouseDown", MouseButtons.Left, 100);
            this.Mouse("OnMouseMove", MouseButtons.Left, 60);
            // Dragging 40 pixels left advances the view 40 frames; moving on to x = 200 would give
            // -100, which stops at 0.
            Assert.Equal(40, this.m_form.m_scrollBar.Value);
            Assert.Equal(40, this.m_form.m_preview.m_samples[0][0]);
            this.Mouse("OnMouseMove", MouseButtons.Left, 200);
            Assert.Equal(0, this.m_form.m_scrollBar.Value);
            Assert.Equal(0, this.m_form.m_preview.m_samples[0][0]);
        }

        [Fact]
        public void DifferenceMarksShowOnlyForVisibleTracks()
        {
            this.OpenTwo();
            this.m_form.m_differences.Checked = true;
            WavePreview preview = this.m_form.m_preview;
            using (Bitmap bitmap = new Bitmap(preview.Width, preview.Height))
            {
                preview.DrawToBitmap(bitmap, preview.ClientRectangle);
                // A red pixel in the bottom row marks a column where visible tracks differ, here
                // 10 against 6410.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(10, preview.Height - 1).ToArgb());
                this.m_form.m_trackVisible[1].Checked = false;
                preview.DrawToBitmap(bitmap, preview.ClientRectangle);
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(10, preview.Height - 1).ToArgb());
                this.m_form.m_trackVisible[1].Checked = true;
                // With track 1's row moved to slot 3, tracks 2 and 3 still differ, so the mark
                // does not need track 1.
                preview.m_samples[2] = preview.m_samples[0];
                preview.m_samples[0] = null;
                preview.DrawToBitmap(bitmap, preview.ClientRectangle);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(10, preview.Height - 1).ToArgb());
            }
        }

        [Fact]
        public void OverviewShowsTrackOne()
        {
            this.OpenTwo();
            // 3000 frames at 8000 Hz and 16 columns a second give 48000 / 8000 = 6 columns.
            Assert.Equal(3000 * 16 / 8000, this.m_form.m_overview.Image.Width);
        }

        [Fact]
        public void SaveMergedSplicesTrackTwoAtScrollPosition()
        {
            this.OpenTwo();
            this.m_form.m_scrollBar.Value = 100;
            this.m_form.m_shift1.Value = 50;
            string merged = Path.Combine(this.m_dir, "merged.wav");
            this.m_form.SaveMerged(merged);
            // Track 1's header and first 100 mono frames at 2 bytes, then track 2 from frame 150
            // on at 4 bytes a stereo frame, with the sizes at bytes 4 and 40 set from the total.
            byte[] expected = File.ReadAllBytes(this.File1).Take(44 + 100 * 2).Concat(File.ReadAllBytes(this.File2).Skip(44 + 150 * 4)).ToArray();
            BitConverter.GetBytes(expected.Length - 8).CopyTo(expected, 4);
            BitConverter.GetBytes(expected.Length - 44).CopyTo(expected, 40);
            Assert.Equal(expected, File.ReadAllBytes(merged));
            string chunks = WavLoaderTests.WriteWithChunks(Path.Combine(this.m_dir, "chunks.wav"), 8000, WavLoaderTests.Ramp(3000, 0));
            // Open resets the scroll position, but the shift control keeps 50, so track 2 still
            // starts at frame 150.
            this.m_form.Open(new string[] { chunks, this.File2 });
            this.m_form.m_scrollBar.Value = 100;
            this.m_form.SaveMerged(merged);
            using (wavLoader loader = new wavLoader(merged))
            {
                Assert.True(loader.ReadHeader());
                // The chunked header is 58 bytes with its data size at byte 54; reading back gives
                // track 1's frames 98 and 99, then track 2's frame 150, 6400 + 150 = 6550.
                Assert.Equal(new int[] { 98, 99, 6550 }, loader.ReadSamples(98, 3));
            }
        }
    }
}
