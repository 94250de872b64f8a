// Stand-in for WpfMath's FormulaControl (WpfMath.Controls), which NuGet does not serve here. A
// LaTeX renderer is not rebuilt: this control shows the formula's LaTeX text as it is.
using System.Windows.Controls;

namespace WpfMath.Controls
{
    public class FormulaControl : UserControl
    {
        private readonly TextBlock text = new TextBlock();

        public FormulaControl()
        {
            Content = text;
        }

        public string Formula
        {
            get { return text.Text; }
            set { text.Text = value; }
        }
    }
}
