using System.Drawing;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// 颜色与"#AARRGGBB"文本的转换
    /// </summary>
    public static class ColorUtil
    {
        /// <summary>
        /// 读取"#AARRGGBB"；也接受没有透明度的"#RRGGBB"（不透明）
        /// </summary>
        public static Color HexToColor(string hex)
        {
            string digits = hex.Trim().TrimStart('#');
            int value = int.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (digits.Length == 6)
            {
                value |= unchecked((int)0xFF000000);
            }
            return Color.FromArgb(value);
        }

        public static string ColorToHex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
    }
}
