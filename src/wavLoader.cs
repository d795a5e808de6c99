using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace AudioCompareMerge
{
	/// <summary>
	/// Strucure for simple loading some information of .wav file
	/// And then load it signal by small parts.
	/// </summary>
	internal class wavLoader:IDisposable
	{
        FileStream m_file;
        internal uint m_dataOffset;
        int        m_blockAlign,
                   m_samplesCount,
                   m_frequency;
        string     m_filename ;
        /// <summary>Constructor of class wavLoader. This constructor opens file.</summary>
		public wavLoader(string filename)
		{
            m_filename = filename;
            m_file = new FileStream(filename,FileMode.Open,FileAccess.Read);
        }
        public void Dispose()
        {
            m_file.Close();
            m_file.Dispose();
        }
        public bool ReadHeader()
        {
            byte[] buffer = new byte[1024];
            // The header is read from the first 1024 bytes: "fmt " at 12, then "data" after it and
            // after any other chunks between them.
            int read = m_file.Read(buffer,0,buffer.Length);
            if (buffer[0] == (byte)'R' &&
                buffer[1] == (byte)'I' &&
                buffer[2] == (byte)'F' &&
                buffer[3] == (byte)'F')
            {
                if (
                    buffer[8]  == (byte)'W' &&
                    buffer[9]  == (byte)'A' &&
                    buffer[10] == (byte)'V' &&
                    buffer[11] == (byte)'E')
                {
                    if (buffer[12] == (byte)'f' &&
                        buffer[13] == (byte)'m' &&
                        buffer[14] == (byte)'t' &&
                        buffer[15] == (byte)' ')
                    {
                        // Sample rate is at offset 24 and block align (bytes per frame over all
                        // channels) at 32.
                        m_frequency = (int)BitConverter.ToUInt32(buffer,24);
                        m_blockAlign          = BitConverter.ToUInt16(buffer,32);
                    }
                    else
                    {
                        return false;
                    }
                    // Chunks other than "data" (such as LIST) are skipped; each is padded to an even size.
                    int data = 20 + (int)BitConverter.ToUInt32(buffer, 16);
                    while (data + 8 <= read && System.Text.Encoding.ASCII.GetString(buffer, data, 4) != "data")
                    {
                        data += 8 + (int)((BitConverter.ToUInt32(buffer, data + 4) + 1) & ~1u);
                    }
                    // The loop stops at "data" or past the bytes read.
                    if (data + 8 <= read)
                    {
                        uint dataSize = BitConverter.ToUInt32(buffer,data + 4);
                        // Sample data starts after the data chunk's 8-byte header and runs for its
                        // size or to end of file, whichever comes first; e.g. 88200 bytes with
                        // blockAlign 4 give 22050 samples.
                        m_dataOffset = (uint)data + 8;
                        m_samplesCount = (int)(Math.Min(dataSize, m_file.Length - m_dataOffset) / m_blockAlign);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// How much samples you have available
        /// </summary>
        public int Length
        {
            get
            {
                return this.m_samplesCount;
            }
        }
        public int samplesPerSecond 
        { 
            get 
            { 
                return this.m_frequency; 
            } 
        }

        public string Filename
        {
            get
            {
                return this.m_filename;
            }
        }

        /// <summary>Function read data from file and return it as int array</summary>
        /// <param name="position">
        /// Possition in stream in samples(NOT IN STREAM!). 
        /// If this possition it equal 0 that you read all from beginning of file.
        /// This parameter can be negative.In that case read missing samples and fill it by zerro.  
        /// </param>
        /// <param name="count">Count of samples mmust be read</param>
        public int[] ReadSamples(long position,int count)
        {
            int[] values = new int[count];

            int cur = 0;
            // Negative positions fill the front of the result with zeros; e.g. position -3, count
            // 10 gives three zeros, then seven samples from the start of the data.
            for (;position < 0 && count > 0; position++,count--)
            {
                values[cur] = 0;
                cur++;
            }
            if (count > 0)
            {
                // Positions are in frames, so the byte offset is dataOffset + position * blockAlign.
                m_file.Seek(m_dataOffset + position * m_blockAlign,SeekOrigin.Begin);
                byte[] buffer = new byte[count * m_blockAlign];
                int readed = m_file.Read(buffer,0,buffer.Length);
                // Samples past end of file are left as 0. Only the first 16-bit value of each
                // frame is decoded, so with several channels only the first channel is returned.
                for (int i = 0; i < readed/m_blockAlign && position + i < m_samplesCount; i++)
                {
                    values[cur] = Sample(buffer, i);
                    cur++;
                }
            }
            return values;
        }
        /// <summary>The first 16-bit value of frame i; a 1-byte frame is 8-bit mono, unsigned, and is scaled to 16 bits.</summary>
        int Sample(byte[] buffer, int i)
        {
            return m_blockAlign == 1 ? (buffer[i] - 128) << 8 : BitConverter.ToInt16(buffer, i * m_blockAlign);
        }
        /// <summary>
        /// Copies whole frames in chunks of up to 1024, stopping early at end of file.
        /// </summary>
        public void CopyToStream(FileStream fs,long position,int count)
        {
            byte[] buffer = new byte[1024 * m_blockAlign];
            // Negative positions are written as zero frames, as ReadSamples gives them, from the
            // buffer before anything is read into it.
            for (; position < 0 && count > 0; position++, count--)
            {
                fs.Write(buffer, 0, m_blockAlign);
            }
            count = (int)Math.Min(count, m_samplesCount - position);
            m_file.Seek(m_dataOffset + position * m_blockAlign, SeekOrigin.Begin);
            int readed = buffer.Length;
            while (count > 0)
            {
                readed = count > 1024 ? 1024 : count;
                readed *= m_blockAlign;
                readed = m_file.Read(buffer,0,readed);
                if (readed <= 0)
                {
                    break;
                }
                fs.Write(buffer,0,readed);
                // Counts down in frames read; a partial frame at end of file is still written, but
                // not counted.
                count -= readed / m_blockAlign;
            }
        }
        /// <summary>Create bitmap with height 256 and 16 pixels per second.</summary>
        public Bitmap CreatePreviewBitmap(Color color)
        {
            // Width is 16 columns per second of sound: samples * 16 / rate, e.g. 441000 samples at
            // 44100 Hz give 160 pixels; at least one column for a sound shorter than that.
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)((long)m_samplesCount * 16 / m_frequency)), 256, PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.FillRectangle(Brushes.White, 0, 0, bitmap.Width, bitmap.Height);
                // Alternating beige-to-white bands every 960 columns, which is one minute at 16
                // columns per second; grey lines every 16 columns mark seconds.
                using (Brush b = new LinearGradientBrush(new Point(0, 0), new Point(960, 0), Color.Beige, Color.White))
                {
                    for (int i = 0; i < bitmap.Width; i += 960)
                    {
                        graphics.FillRectangle(b, i, 0, 960, bitmap.Height);
                    }
                }
                for (int i = 16; i < bitmap.Width; i += 16)
                {
                    graphics.DrawLine(Pens.LightGray, i, 0, i, bitmap.Height);
                }
                graphics.TranslateTransform(0, bitmap.Height / 2);
                // Scaling by 0.01 maps a 16-bit amplitude of up to 32767 to about 327 units, so
                // loud parts clip against the 128-pixel half height.
                graphics.ScaleTransform(1, 0.01f);

                // Each column averages one sixteenth of a second of frames.
                int readCount = m_frequency / 16;

                m_file.Seek(m_dataOffset, SeekOrigin.Begin);
                byte[] buffer = new byte[readCount * m_blockAlign];
                using (Pen pen = new Pen(color))
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int readed = m_file.Read(buffer, 0, buffer.Length);
                        long value = 0;
                        for (int i = 0; i < readed / m_blockAlign; i++)
                        {
                            value += Math.Abs(Sample(buffer, i));
                        }
                        // A column with no full frame read (an empty sound) stays 0.
                        value /= Math.Max(1, readed / m_blockAlign);
                        graphics.DrawLine(pen, x, -value, x, value);
                    }
                }
            }
            return bitmap;
        }
 	}
}
