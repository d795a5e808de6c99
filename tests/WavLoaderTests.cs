/*
 * Writes WAV files byte by byte with BinaryWriter and checks how wavLoader parses headers, reads
 * first-channel samples, copies raw frames and draws its overview bitmap. Write, WriteWithChunks
 * and Ramp are internal and static so MainFormTests builds its files with them; each test here
 * works in its own temporary directory, removed by Dispose.
 */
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
            // Layout: RIFF size 36 + data size, a 16-byte fmt chunk with format 1 (PCM), channels,
            // rate, byte rate, block align and 16 bits, then the data chunk; the constant second
            // channel lets tests tell that only the first is read.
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

        /// <summary>Writes a 16-bit mono WAV file with an 18-byte fmt chunk and a LIST chunk before and after the data.</summary>
        internal static string WriteWithChunks(string path, int rate, short[] samples)
        {
            // Rebuilds the plain file: fmt size becomes 18 with a zero two-byte tail, a LIST chunk
            // of odd size 3 plus its pad byte goes before the data chunk and a 4-byte LIST after
            // it, so samples start at byte 58 instead of 44.
            byte[] plain = File.ReadAllBytes(Write(path, rate, 1, samples));
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(plain, 0, 16);
                w.Write(18);
                w.Write(plain, 20, 16);
                w.Write((short)0);
                w.Write(Encoding.ASCII.GetBytes("LIST\x03\0\0\0abc\0"));
                w.Write(plain, 36, plain.Length - 36);
                w.Write(Encoding.ASCII.GetBytes("LIST\x04\0\0\0\x7f\x7f\x7f\x7f"));
            }
            return path;
        }

        internal static short[] Ramp(int count, int start)
        {
            short[] samples = new short[count];
            for (int i = 0; i < count; i++)
            {
                // Values wrap past short.MaxValue; the tests stay well below it.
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
                // Length counts frames, so 50 stereo frames give 50, not 100.
                Assert.Equal(100, mono.Length);
                Assert.Equal(8000, mono.samplesPerSecond);
                Assert.Equal(50, stereo.Length);
                Assert.Equal(11025, stereo.samplesPerSecond);
            }
            using (wavLoader chunks = new wavLoader(WriteWithChunks(Path.Combine(this.m_dir, "chunks.wav"), 8000, Ramp(100, 0))))
            {
                Assert.True(chunks.ReadHeader());
                Assert.Equal(100, chunks.Length);
                // Reading stops at the data chunk's size, so the trailing LIST bytes come back as
                // zeros, not samples.
                Assert.Equal(new int[] { 98, 99, 0, 0 }, chunks.ReadSamples(98, 4));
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
                // Frames before 0 read as 0 and reading resumes at frame 0; past frame 99 zeros
                // fill in again.
                Assert.Equal(new int[] { 0, 0, 0, 100, 101, 102 }, loader.ReadSamples(-3, 6));
                Assert.Equal(new int[] { 198, 199, 0, 0 }, loader.ReadSamples(98, 4));
            }
            // 8-bit mono: 200 unsigned samples, silence (128) but for 255 and 0 at 1 and 2.
            string eight = Write(Path.Combine(this.m_dir, "eight.wav"), 1600, 1, new short[100]);
            byte[] bytes = File.ReadAllBytes(eight);
            // Bytes 32 and 34 are block align and bits per sample; with align 1 the 200 data bytes
            // become 200 one-byte frames, sample n at byte 44 + n.
            bytes[32] = 1;
            bytes[34] = 8;
            for (int i = 44; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(i == 45 ? 255 : i == 46 ? 0 : 128);
            }
            File.WriteAllBytes(eight, bytes);
            using (wavLoader loader = new wavLoader(eight))
            {
                Assert.True(loader.ReadHeader());
                // 8-bit samples are centred on 128 and scaled by 256: (255 - 128) * 256 = 32512
                // and (0 - 128) * 256 = -32768.
                Assert.Equal(new int[] { 0, 32512, -32768, 0 }, loader.ReadSamples(0, 4));
                using (Bitmap bitmap = loader.CreatePreviewBitmap(Color.Red))
                {
                    // 200 frames at 1600 Hz is 0.125 s, and 16 columns a second give 2.
                    Assert.Equal(2, bitmap.Width);
                }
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
                    // From 10, 5 frames; from 95, only the 5 left; from -2, two zero frames then
                    // frame 0: at 4 bytes a frame, 20 + 20 + 12 = 52 bytes, bytes 40 to 47 zero.
                    loader.CopyToStream(fs, -2, 3);
                }
                byte[] expected = new byte[52];
                Array.Copy(source, 44 + 10 * 4, expected, 0, 20);
                Array.Copy(source, 44 + 95 * 4, expected, 20, 20);
                Array.Copy(source, 44, expected, 48, 4);
                Assert.Equal(expected, File.ReadAllBytes(copy));
            }
            using (wavLoader chunks = new wavLoader(WriteWithChunks(Path.Combine(this.m_dir, "chunks.wav"), 8000, Ramp(100, 0))))
            using (FileStream fs = File.Create(Path.Combine(this.m_dir, "end.raw")))
            {
                Assert.True(chunks.ReadHeader());
                chunks.CopyToStream(fs, 98, 5);
                // Frames 98 and 99 of the mono file are 4 bytes; the copy ends with the data
                // chunk, before the trailing LIST.
                Assert.Equal(4, fs.Length);
            }
        }

        [Fact]
        public void CreatePreviewBitmapDrawsSixteenColumnsASecond()
        {
            short[] loud = new short[3200];
            for (int i = 0; i < loud.Length; i++)
            {
                // Alternating extremes make each column span the full height, so both the centre
                // row 128 and row 20 are drawn.
                loud[i] = i % 2 == 0 ? short.MaxValue : short.MinValue;
            }
            using (wavLoader loader = this.Open("loud.wav", 1600, 1, loud))
            using (Bitmap bitmap = loader.CreatePreviewBitmap(Color.Red))
            {
                // 3200 frames at 1600 Hz is 2 s, so 32 columns.
                Assert.Equal(32, bitmap.Width);
                Assert.Equal(256, bitmap.Height);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 128).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 20).ToArgb());
            }
            using (wavLoader empty = this.Open("empty.wav", 1600, 1, new short[0]))
            using (Bitmap bitmap = empty.CreatePreviewBitmap(Color.Red))
            {
                // An empty track still gets a one-column bitmap.
                Assert.Equal(1, bitmap.Width);
            }
        }
    }
}
