// Stand-in for the outside AlSkin control library (not served by any registry): only the members
// the updater's form uses. It draws a turning spinner in BaseColor while started.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlSkin.AlControl
{
    public class AlLoadingProgress : Control
    {
        private const int Spokes = 12;
        private readonly Timer timer = new Timer();
        private int step;

        public AlLoadingProgress()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            timer.Interval = 80;
            timer.Tick += delegate { step = (step + 1) % Spokes; Invalidate(); };
        }

        public Color BaseColor { get; set; }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!timer.Enabled) return;
            float cx = Width / 2f, cy = Height / 2f, outer = Math.Min(cx, cy) - 2, inner = outer / 2;
            for (int i = 0; i < Spokes; i++)
            {
                // The spoke at the current step is drawn darkest; the others fade behind it.
                int alpha = 255 - ((i - step + Spokes) % Spokes) * 200 / Spokes;
                double a = 2 * Math.PI * i / Spokes;
                using (Pen pen = new Pen(Color.FromArgb(alpha, BaseColor), 3))
                {
                    e.Graphics.DrawLine(pen, cx + (float)(inner * Math.Cos(a)), cy + (float)(inner * Math.Sin(a)),
                        cx + (float)(outer * Math.Cos(a)), cy + (float)(outer * Math.Sin(a)));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
