/*
 * Panel with double buffering turned on at construction; it makes the protected SetStyle callable
 * from outside the class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Security.Permissions;
namespace BrileDor
{
    public class HeaderBar : Panel
    {
        public HeaderBar()
        {
            DoubleBuffered = true;
        }
        
        public new void SetStyle(ControlStyles flag, bool value)
        {
            base.SetStyle(flag, value);
        }
    }
}
