/*
 * Draws a circular gauge into a new premultiplied 32-bit bitmap: a dark disc, then the optional
 * icon, then a lighter wedge sized by the percentage. The returned image is the shared static
 * buffer, which the next call replaces.
 */
using System.Drawing;

namespace BrileDor.Graph
{
    class PieChart
    {
        public static Bitmap Icon { get; set; }

        private static Bitmap mBuffer;

        /// <summary>
        /// percentage is a fraction of a full turn, so 0.25 gives 90 degrees.
        /// </summary>
        public static Image BuildChart(int width, int height, float percentage, bool invert = false)
        {
            Color frontColor = Color.FromArgb(0, 153, 153);
            Color backColor = Color.FromArgb(0, 51, 51);

            mBuffer = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (Brush brushArcBack = new SolidBrush(backColor))
            {
                using (Brush brushArcFront = new SolidBrush(frontColor))
                {
                    using (Graphics g = Graphics.FromImage(mBuffer))
                    {
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        lock (brushArcBack)
                        {
                            // The disc is inset one pixel and the wedges two, leaving a one-pixel
                            // dark rim.
                            g.FillEllipse(brushArcBack, 1, 1, width - 2, height - 2);
                        }

                        lock (brushArcFront)
                        {
                            // The icon covers the disc but lies under the wedge drawn after it.
                            if (Icon != null)
                                g.DrawImage(Icon, 0, 0, width, height);

                            if (invert)
                            {
                                // A full light disc is drawn, then a dark wedge clockwise from
                                // twelve o'clock; 0.25 darkens 90 degrees.
                                g.FillEllipse(brushArcFront, 2, 2, width - 4, height - 4);
                                g.FillPie(brushArcBack, 2, 2, width - 4, height - 4, -90, percentage * 360.0f);
                            }
                            else
                            {
                                // The light wedge covers the rest of the turn, so 0.25 sweeps 270
                                // degrees.
                                g.FillPie(brushArcFront, 2, 2, width - 4, height - 4, -90, 360.0f - percentage * 360.0f);
                            }
                            return mBuffer;
                        }
                    }
                }
            }

        }
    }
}
