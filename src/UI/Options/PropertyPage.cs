using System.Drawing;
using System.Windows.Forms;

namespace BrileDor.UI.Options
{
    /// <summary>
    /// One page of the options dialog: its Text and Image name it in the page list, and OnApply
    /// stores its values.
    /// </summary>
    public class PropertyPage : UserControl
    {
        public virtual Image Image => null;

        public virtual bool OnApply()
        {
            return true;
        }
    }
}
