using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace AudioCompareMerge.Tests
{
    public class WavLoaderTests : IDisposable
    {
        private string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(this.m_dir, true);
        }

        /// <summary>Writes a 16-bit PCM WAV file with the 44-byte header; a second channel holds -1.</summary>
        internal static string Write(string path, int rate, int channels, short[] samples)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                int size = samples.Length * channels * 2;
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + size);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)channels);
                w.Write(rate);
                w.Write(rate * channels * 2);
                w.Write((short)(channels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(size);
                foreach (short sample in samples)
                {
                    w.Write(sample);
                    if (channels == 2)
                    {
                        w.Write((short)-1);
                    }
                }
            }
            return path;
        }

        internal static short[] Ramp(int count, int start)
        {
            short[] samples = new short[count];
            for (int i = 0; i < count; i++)
            {
                samples[i] = (short)(start + i);
            }
            return samples;
        }

        private wavLoader Open(string name, int rate, int channels, short[] samples)
        {
            wavLoader loader = new wavLoader(Write(Path.Combine(this.m_dir, name), rate, channels, samples));
            Assert.True(loader.ReadHeader());
            return loader;
        }

        [Fact]
        public void ReadHeaderGivesLengthAndRateAndRefusesOtherFiles()
        {
            using (wavLoader mono = this.Open("mono.wav", 8000, 1, Ramp(100, 0)))
            using (wavLoader stereo = this.Open("stereo.wav", 11025, 2, Ramp(50, 0)))
            {
                Assert.Equal(100, mono.Length);
                Assert.Equal(8000, mono.samplesPerSecond);
                Assert.Equal(50, stereo.Length);
                Assert.Equal(11025, stereo.samplesPerSecond);
            }
            string other = Path.Combine(this.m_dir, "other.wav");
            File.WriteAllBytes(other, new byte[64]);
            using (wavLoader loader = new wavLoader(other))
            {
                Assert.False(loader.ReadHeader());
            }
        }

        [Fact]
        public void ReadSamplesGivesFirstChannelWithZerosBeforeStartAndPastEnd()
        {
            using (wavLoader loader = this.Open("stereo.wav", 8000, 2, Ramp(100, 100)))
            {
                Assert.Equal(new int[] { 110, 111, 112, 113, 114 }, loader.ReadSamples(10, 5));
                Assert.Equal(new int[] { 0, 0, 0, 100, 101, 102 }, loader.ReadSamples(-3, 6));
                Assert.Equal(new int[] { 198, 199, 0, 0 }, loader.ReadSamples(98, 4));
            }
        }

        [Fact]
        public void CopyToStreamCopiesFramesAndStopsAtEnd()
        {
            using (wavLoader loader = this.Open("stereo.wav", 8000, 2, Ramp(100, 0)))
            {
                byte[] source = File.ReadAllBytes(loader.Filename);
                string copy = Path.Combine(this.m_dir, "copy.raw");
                using (FileStream fs = File.Create(copy))
                {
                    loader.CopyToStream(fs, 10, 5);
                    loader.CopyToStream(fs, 95, 20);
                }
                byte[] expected = new byte[40];
                Array.Copy(source, 44 + 10 * 4, expected, 0, 20);
                Array.Copy(source, 44 + 95 * 4, expected, 20, 20);
                Assert.Equal(expected, File.ReadAllBytes(copy));
            }
        }

        [Fact]
        public void CreatePreviewBitmapDrawsSixteenColumnsASecond()
        {
            short[] loud = new short[3200];
            for (int i = 0; i < loud.Length; i++)
            {
                loud[i] = (short)(i % 2 == 0 ? 30000 : -30000);
            }
            using (wavLoader loader = this.Open("loud.wav", 1600, 1, loud))
            using (Bitmap bitmap = loader.CreatePreviewBitmap(Color.Red))
            {
                Assert.Equal(32, bitmap.Width);
                Assert.Equal(256, bitmap.Height);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 128).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 20).ToArgb());
            }
        }
    }
}
