/*
 * Three mark values for a tab: none, red and green.
 */
using BrileDor.Inspector;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BrileDor.UI.CustomControls
{
    public enum TabMarkType
    {
        mtNone,
        mtRed,
        mtGreen
    }
}
