// Stand-in for the CSkin skin library's controls and enums (namespaces CCWin.SkinControl and
// CCWin.SkinClass), which NuGet does not serve here. SkinButton paints a flat button in BaseColor
// with its border in BorderColor; the glow, glass and image options are kept as set.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinClass
{
    public enum RoundStyle
    {
        None
    }

    public enum ControlState
    {
        Normal
    }
}

namespace CCWin.SkinControl
{
    public class SkinButton : Button
    {
        public SkinButton()
        {
            FlatStyle = FlatStyle.Flat;
        }

        public Color BaseColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public Color BorderColor
        {
            get { return FlatAppearance.BorderColor; }
            set { FlatAppearance.BorderColor = value; }
        }

        public CCWin.SkinClass.ControlState ControlState { get; set; }
        public Image DownBack { get; set; }
        public bool FadeGlow { get; set; }
        public bool IsDrawBorder { get; set; }
        public bool IsDrawGlass { get; set; }
        public Image MouseBack { get; set; }
        public Image NormlBack { get; set; }
    }

    public class SkinPictureBox : PictureBox
    {
    }
}
