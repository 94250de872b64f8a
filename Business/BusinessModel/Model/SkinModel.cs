using System.Drawing;

namespace Business.BusinessModel.Model
{
    /// <summary>
    /// 一套皮肤的颜色
    /// </summary>
    public class SkinModel
    {
        public Color backColor;
        public Color lineColor;

        public Color rootNodeBorderColor;
        public Color rootNodeBackColor;
        public Color rootNodeTextColor;

        public Color mainNodeBorderColor;
        public Color mainNodeBackColor;
        public Color mainNodeTextColor;

        public Color normalNodeBorderColor;
        public Color normalNodeBackColor;
        public Color normalNodeTextColor;

        public Color labelNodeBorderColor;
        public Color labelNodeBackColor;
        public Color labelNodeTextColor;
    }
}
