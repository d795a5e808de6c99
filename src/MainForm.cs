/*
 * Keeps up to three WAV tracks open and shows a window of their samples laid over one another,
 * with an overview bitmap of track 1 and a scroll bar that sets the first frame shown. Open fills
 * the track slots, sizes the scroll bar and builds the overview. Scroll moves, shift changes and
 * the preview's UpdateSamples event all lead to Reload, which reads a fresh window from each
 * track, while the visibility and difference toggles only repaint. SaveMerged writes track 1 up to
 * the scroll position, then track 2 from there plus its shift.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AudioCompareMerge
{
	/// <summary>
	/// Main window: up to three tracks laid over one another in a WavePreview, with an overview
	/// of track 1 above and a scroll bar below.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Open fills these slots in order with no gaps, so a track in slot 1 means slot 0 holds
        /// one too; a null slot has no track and gives a null preview row.
        /// </summary>
        internal wavLoader[]      m_tracks = new wavLoader[3];
        internal WavePreview      m_preview;
        internal HScrollBar       m_scrollBar;
        /// <summary>
        /// Offsets in frames of tracks 2 and 3 from the scroll position, copied into the preview by
        /// m_shift_ValueChanged.
        /// </summary>
        internal NumericUpDown    m_shift1;
        internal NumericUpDown    m_shift2;
        internal CheckBox[]       m_trackVisible = new CheckBox[3];
        internal CheckBox         m_differences;
        private Panel             m_overviewPanel;
        internal PictureBox       m_overview;
        private FlowLayoutPanel   m_toolbar;
        private Button            m_open;
        private Button            m_save;

		public MainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The preview is added first and the toolbar last; WinForms docks the last-added control
		/// first, so the toolbar sits above the overview panel, the scroll bar takes the bottom and
		/// the preview fills the rest. The preview is handed the scroll bar so that it can move it
		/// itself.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_preview = new AudioCompareMerge.WavePreview();
			this.m_scrollBar = new System.Windows.Forms.HScrollBar();
			this.m_overviewPanel = new System.Windows.Forms.Panel();
			this.m_overview = new System.Windows.Forms.PictureBox();
			this.m_toolbar = new System.Windows.Forms.FlowLayoutPanel();
			this.m_open = new System.Windows.Forms.Button();
			this.m_save = new System.Windows.Forms.Button();
			this.m_shift1 = new System.Windows.Forms.NumericUpDown();
			this.m_shift2 = new System.Windows.Forms.NumericUpDown();
			this.m_differences = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// m_preview
			// 
			this.m_preview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_preview.color = new Color[] { Color.Blue, Color.Green, Color.DarkOrange };
			this.m_preview.m_scrollBar = this.m_scrollBar;
			this.m_preview.UpdateSamples += new WavePreview.delegate_NoParams(this.Reload);
			// 
			// m_scrollBar
			// 
			this.m_scrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_scrollBar.Minimum = 0;
			this.m_scrollBar.Maximum = 0;
			this.m_scrollBar.ValueChanged += new System.EventHandler(this.m_scrollBar_ValueChanged);
			// 
			// m_overviewPanel, m_overview
			// 
			this.m_overviewPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_overviewPanel.Height = 276;
			this.m_overviewPanel.AutoScroll = true;
			this.m_overviewPanel.Controls.Add(this.m_overview);
			this.m_overview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			// 
			// m_toolbar
			// 
			this.m_toolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_toolbar.AutoSize = true;
			this.m_open.Text = "Open…";
			this.m_open.Click += new System.EventHandler(this.m_open_Click);
			this.m_save.Text = "Save merged…";
			this.m_save.AutoSize = true;
			this.m_save.Click += new System.EventHandler(this.m_save_Click);
			this.m_toolbar.Controls.Add(this.m_open);
			this.m_toolbar.Controls.Add(this.m_save);
			for (int i = 0; i < 3; i++)
			{
				// Each track's check box, in its colour; tracks 2 and 3 have their shift beside it.
				this.m_trackVisible[i] = new System.Windows.Forms.CheckBox();
				this.m_trackVisible[i].Text = "Track " + (i + 1);
				this.m_trackVisible[i].ForeColor = this.m_preview.color[i];
				this.m_trackVisible[i].Checked = true;
				this.m_trackVisible[i].AutoSize = true;
				this.m_trackVisible[i].Tag = i;
				this.m_trackVisible[i].CheckedChanged += new System.EventHandler(this.m_trackVisible_CheckedChanged);
				this.m_toolbar.Controls.Add(this.m_trackVisible[i]);
				if (i > 0)
				{
					this.m_toolbar.Controls.Add(i == 1 ? this.m_shift1 : this.m_shift2);
				}
			}
			this.m_shift1.Minimum = this.m_shift2.Minimum = -10000000;
			this.m_shift1.Maximum = this.m_shift2.Maximum = 10000000;
			this.m_shift1.ValueChanged += new System.EventHandler(this.m_shift_ValueChanged);
			this.m_shift2.ValueChanged += new System.EventHandler(this.m_shift_ValueChanged);
			this.m_toolbar.Controls.Add(this.m_differences);
			this.m_differences.Text = "Differences";
			this.m_differences.AutoSize = true;
			this.m_differences.CheckedChanged += new System.EventHandler(this.m_differences_CheckedChanged);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(1000, 700);
			this.Controls.Add(this.m_preview);
			this.Controls.Add(this.m_scrollBar);
			this.Controls.Add(this.m_overviewPanel);
			this.Controls.Add(this.m_toolbar);
			this.Text = "AudioCompareMerge";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        /// <summary>
        /// Opens up to three files as tracks 1, 2, 3 in place of the open ones; a file that is not
        /// a WAV file is skipped. Returns the names of the skipped files.
        /// </summary>
        internal string Open(string[] filenames)
        {
            // Tracks are closed before the loop, so a call with no valid file leaves none open;
            // once three files are accepted the loop stops, and later names are neither opened nor
            // reported.
            this.CloseTracks();
            string rejected = "";
            int count = 0;
            int length = 0;
            for (int i = 0; i < filenames.Length && count < 3; i++)
            {
                wavLoader track = new wavLoader(filenames[i]);
                if (track.ReadHeader())
                {
                    this.m_tracks[count++] = track;
                    length = Math.Max(length, track.Length);
                }
                else
                {
                    track.Dispose();
                    rejected += filenames[i] + "\n";
                }
            }
            // Each open starts at position 0, and the range becomes the longest track's length in
            // frames, e.g. 3000 for two 3000-frame files.
            this.m_scrollBar.Value = 0;
            this.m_scrollBar.Maximum = length;
            if (this.m_overview.Image != null)
            {
                this.m_overview.Image.Dispose();
                this.m_overview.Image = null;
            }
            if (this.m_tracks[0] != null)
            {
                // Mono's libgdiplus draws no 24-bit bitmap on screen, so the overview shows a
                // 32-bit copy.
                using (Bitmap bitmap = this.m_tracks[0].CreatePreviewBitmap(this.m_preview.color[0]))
                {
                    this.m_overview.Image = new Bitmap(bitmap);
                }
            }
            // Called directly because the scroll value may already have been 0 and then raised no
            // ValueChanged.
            this.Reload();
            return rejected;
        }

        internal void OpenAndReport(string[] filenames)
        {
            string rejected = this.Open(filenames);
            if (rejected.Length > 0)
            {
                MessageBox.Show("Not a WAV file:\n" + rejected, this.Text);
            }
        }

        private void CloseTracks()
        {
            for (int i = 0; i < 3; i++)
            {
                if (this.m_tracks[i] != null)
                {
                    this.m_tracks[i].Dispose();
                    this.m_tracks[i] = null;
                }
            }
        }

        /// <summary>Reads each track's samples for the view, from the scroll position plus its shift.</summary>
        private void Reload()
        {
            // Track 1 has no shift of its own. One frame is read per pixel column, so with scroll
            // 100, shift 50 and width 800, track 2 supplies frames 150 to 949, zero-filled past
            // its end.
            int[] shifts = { 0, this.m_preview.m_shift1, this.m_preview.m_shift2 };
            for (int i = 0; i < 3; i++)
            {
                this.m_preview.m_samples[i] = this.m_tracks[i] == null ? null :
                    this.m_tracks[i].ReadSamples(this.m_scrollBar.Value + shifts[i], this.m_preview.ClientSize.Width);
            }
            this.m_preview.Invalidate();
        }

        /// <summary>
        /// Writes track 1's header (all before its samples), track 1 up to the splice point (the
        /// scroll position), then track 2 from the splice point plus its shift to its end, and
        /// sets both size fields.
        /// </summary>
        internal void SaveMerged(string filename)
        {
            // m_dataOffset is where track 1's samples start, 44 for the plain header, so header
            // holds every chunk before them, ending with the data chunk's size field.
            int offset = (int)this.m_tracks[0].m_dataOffset;
            byte[] header = new byte[offset];
            using (FileStream source = File.OpenRead(this.m_tracks[0].Filename))
            {
                source.Read(header, 0, header.Length);
            }
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
            {
                fs.Write(header, 0, header.Length);
                int splice = this.m_scrollBar.Value;
                this.m_tracks[0].CopyToStream(fs, 0, splice);
                // start is negative when the shift outweighs the splice, and CopyToStream then
                // writes zero frames for the part before the file.
                long start = splice + this.m_preview.m_shift1;
                this.m_tracks[1].CopyToStream(fs, start, (int)(this.m_tracks[1].Length - start));
                // Both sizes come from the final length: RIFF size at byte 4 is length minus 8,
                // data size at offset - 4 is all after the header. Example: 44 + 100 mono frames
                // (200 bytes) + 2850 stereo frames (11400 bytes) = 11644 bytes, giving 11636 and
                // 11600.
                fs.Seek(4, SeekOrigin.Begin);
                fs.Write(BitConverter.GetBytes((uint)(fs.Length - 8)), 0, 4);
                fs.Seek(offset - 4, SeekOrigin.Begin);
                fs.Write(BitConverter.GetBytes((uint)(fs.Length - offset)), 0, 4);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Disposes the tracks once the window is gone.
            this.CloseTracks();
        }

        private void m_open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "WAV files (*.wav)|*.wav";
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.OpenAndReport(dialog.FileNames);
                }
            }
        }

        private void m_save_Click(object sender, EventArgs e)
        {
            if (this.m_tracks[1] == null)
            {
                MessageBox.Show(this, "Open at least two tracks to merge.", this.Text);
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "WAV files (*.wav)|*.wav";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.SaveMerged(dialog.FileName);
                }
            }
        }

        private void m_scrollBar_ValueChanged(object sender, EventArgs e)
        {
            this.Reload();
        }

        private void m_shift_ValueChanged(object sender, EventArgs e)
        {
            this.m_preview.m_shift1 = (int)this.m_shift1.Value;
            this.m_preview.m_shift2 = (int)this.m_shift2.Value;
            this.Reload();
        }

        private void m_trackVisible_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            // Tag carries the track index set when the check box was created.
            this.m_preview.m_visible[(int)box.Tag] = box.Checked;
            this.m_preview.Invalidate();
        }

        private void m_differences_CheckedChanged(object sender, EventArgs e)
        {
            this.m_preview.ShowDifferenceMarks = this.m_differences.Checked;
            this.m_preview.Invalidate();
        }
	}
}
