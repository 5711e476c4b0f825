using System.Drawing;
using System.Windows.Forms;

namespace BrileDor.UI.CustomControls
{
    public static class CursorExtensions
    {
        /// <summary>
        /// Pixels from the hot spot down to the lowest drawn row of the cursor.
        /// </summary>
        public static int GetBaseLineHeight(this Cursor cursor)
        {
            using (var bitmap = new Bitmap(cursor.Size.Width, cursor.Size.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    cursor.Draw(graphics, new Rectangle(Point.Empty, bitmap.Size));
                for (int y = bitmap.Height - 1; y >= 0; y--)
                    for (int x = 0; x < bitmap.Width; x++)
                        if (bitmap.GetPixel(x, y).A != 0)
                            return y + 1 - cursor.HotSpot.Y;
                return 0;
            }
        }
    }
}
