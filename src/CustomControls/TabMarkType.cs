/*
 * Enumerates three mark states: none, red and green.
 */
namespace BrileDor.CustomControls
{
    public enum TabMarkType 
    { 
        mtNone, 
        mtRed, 
        mtGreen 
    };
}
