/*
 * Draws up to three integer sample curves in one control, one pixel column per sample and centred
 * vertically, and can add red bars along the bottom edge where the visible curves disagree.
 * Callers fill m_samples, color and m_visible. The control raises UpdateSamples when it is resized
 * and at each drag step, then repaints. A left-button drag moves the attached scroll bar by the
 * horizontal mouse distance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace AudioCompareMerge
{
	public class WavePreview : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        public int   m_shift1                = 0;
        public int   m_shift2                = 0;
        /// <summary>
        /// Slot i holds one curve, drawn with color[i] when m_visible[i] is true; every paint step
        /// skips a null slot.
        /// </summary>
        public int[][] m_samples             = new int[3][];
        public  Color[] color                = new Color[3];
        public bool[]  m_visible             = new bool[3];
        /// <summary>
        /// When true, OnPaint adds the red difference bars and a translucent underlay in the
        /// background colour beneath each curve.
        /// </summary>
        public bool    ShowDifferenceMarks   = false;
        /// <summary>
        /// Must be assigned before a left-button drag, because OnMouseMove reads and sets its Value
        /// without a null check.
        /// </summary>
        public HScrollBar m_scrollBar        = null;
		public WavePreview()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Double buffering, with all painting done in WM_PAINT, keeps the repaint after each
            // resize or drag from flickering.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.m_visible[0] = true;
            this.m_visible[1] = true;
            this.m_visible[2] = true;
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			// 
			// WavePreview
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion

        #region UpdateSamples
        public delegate void delegate_NoParams();
        /// <summary>
        /// Backing delegate for UpdateSamples. The add and remove accessors change it under a lock
        /// on the control, and OnSizeChanged and OnMouseMove invoke it directly.
        /// </summary>
        private delegate_NoParams _UpdateSamples = null;
        public event delegate_NoParams UpdateSamples
        {
            add
            {
                lock (this)
                {
                    _UpdateSamples += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _UpdateSamples -= value;
                }
            }
        }

        #endregion
        /// <summary>
        /// UpdateSamples handlers run synchronously here, so they finish before the paint queued by
        /// Invalidate.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (this._UpdateSamples != null)
            {
                this._UpdateSamples();
            }
            this.Invalidate();
        }

        /// <summary>
        /// Paints in three passes: difference bars, then underlays, then the coloured curves, so
        /// each later pass covers the earlier ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ShowDifferenceMarks)
            {
                //Рисую установочное место
                if (m_samples[0] != null || m_samples[1] != null || m_samples[2] != null)
                {
                    Rectangle r = this.ClientRectangle;
                    int height = r.Height;
                    // The loop bound comes from the first loaded curve, so difference marks assume
                    // every other loaded curve is at least as long; column j is also the pixel x.
                    for (int j = 1; j < (m_samples[0] ?? m_samples[1] ?? m_samples[2]).Length; j++)
                    {
                        // Largest absolute gap between any two loaded, visible curves at column j.
                        // With fewer than two such curves it stays 0 and no bar is drawn.
                        int difference = 0;
                        if (m_samples[0] != null && m_samples[1] != null && m_visible[0] && m_visible[1])
                        {
                            difference = Math.Max(difference, Math.Abs(m_samples[1][j] - m_samples[0][j]));
                        }
                        //Отображение расхождения, если есть
                        if (m_samples[0] != null && m_samples[2] != null && m_visible[0] && m_visible[2])
                        {
                            difference = Math.Max(difference, Math.Abs(m_samples[2][j] - m_samples[0][j]));
                        }
                        if (m_samples[1] != null && m_samples[2] != null && m_visible[1] && m_visible[2])
                        {
                            difference = Math.Max(difference, Math.Abs(m_samples[2][j] - m_samples[1][j]));
                        }
                        if (difference != 0)
                        {
                            // Bar height is the gap divided by 64, with a minimum of 1 pixel, and
                            // the bar rises from the bottom edge. A gap of 200 gives 3 pixels; a
                            // gap of 40 gives 0, which is raised to 1.
                            difference /= 64;
                            if (difference == 0)
                            {
                                difference = 1;
                            }
                            e.Graphics.DrawLine(Pens.Red, j, height - difference, j, height);
                        }
                    }
                }
            }//if(ShowDifferenceMarks)
            // Moves the origin to mid-height so that sample 0 sits on the centre line. Because y
            // grows downward, positive samples plot below that line.
            e.Graphics.TranslateTransform(0, this.ClientRectangle.Height/2);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            //Рисование сигналов. Если m_samples[0] нет, то m_samples[0] будет null, поэтому проверка не идет
            Point[][] points = new Point[m_samples.Length][];
            for (int i = 0; i < m_samples.Length; i++)
            {
                if (m_samples[i] != null && m_visible[i])
                {
                    points[i] = new Point[m_samples[i].Length];
                    for (int j = 0; j < m_samples[i].Length; j++)
                    {
                        // Each sample is divided by 100 and x is the sample index, so a value of
                        // 16000 at index 5 plots at (5, 160) relative to the centre.
                        points[i][j] = new Point(j, m_samples[i][j] / 100);
                    }
                }
                else
                {
                    points[i] = null;
                }
            }
            //Рисую подложку цвета фона по выбранным кривым
            for (int i = 0; i < m_samples.Length; i++)
            {
                if (ShowDifferenceMarks)
                {
                    if (points[i] != null)
                    {
                        // The 5-pixel band in the background colour at alpha 128 partly covers the
                        // red bars under each curve. The coloured lines are then drawn over all
                        // bands.
                        using (Pen pen = new Pen(Color.FromArgb(128, BackColor), 5))
                        {
                            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                            e.Graphics.DrawLines(pen, points[i]);
                        }
                    }
                }
            }
            for (int i = 0; i < m_samples.Length; i++)
            {
                //Цветные рисуются уж при любом раскладе
                if (points[i] != null)
                    using (Pen pen = new Pen(color[i]))
                    {
                        e.Graphics.DrawLines(pen, points[i]);
                    }
            }

        }

        /// <summary>
        /// Last mouse position during a drag. Point.Empty means no drag, so a press exactly at
        /// (0,0) does not start one.
        /// </summary>
        Point m_mouseDownPoint;
        int m_mouseShift = 0;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_mouseDownPoint = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_mouseDownPoint = Point.Empty;
        }
        

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left && !m_mouseDownPoint.IsEmpty)
            {
                // Moving the mouse 10 pixels left gives v = 10 and moves the scroll bar 10 units
                // forward. Resetting the anchor to e.X makes each move add only the step since the
                // previous event.
                int v = m_mouseDownPoint.X - e.X;
                m_mouseDownPoint.X = e.X;
                // Clamped to the bar's Minimum and Maximum, since setting Value outside that range
                // throws.
                m_scrollBar.Value = Math.Max(m_scrollBar.Minimum, Math.Min(m_scrollBar.Maximum, m_scrollBar.Value + v));
                if (_UpdateSamples != null)
                {
                    _UpdateSamples();
                }
            }
        }
	}
}
