using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace GraphicsLayoutHelper
{
    /// <summary>  
    /// 表示BalloonTip可以向哪个方向进行扩展  
    /// </summary>  
    public enum BalloonTipExtendDirection
    {
        /// <summary>  
        /// 默认左对齐  
        /// </summary>  
        Left = 0,
        /// <summary>  
        /// 默认上留白  
        /// </summary>  
        Top = 1,
        /// <summary>  
        /// 默认右留白  
        /// </summary>  
        Right = 2,
        /// <summary>  
        /// 默认下留白  
        /// </summary>  
        Bottom = 3,
        /// <summary>  
        /// 默认左上对齐  
        /// </summary>  
        LeftTop = 4,
        /// <summary>  
        /// 默认右上对齐  
        /// </summary>  
        RightTop = 5,
        /// <summary>  
        /// 默认右下对齐  
        /// </summary>  
        RightBottom = 6,
        /// <summary>  
        /// 默认左下对齐  
        /// </summary>  
        LeftBottom = 7
    }

    /// <summary>  
    /// 表示指定BalloonTip中显示图标的类型  
    /// </summary>  
    public enum BalloonTipIconType
    {
        /// <summary>  
        /// 无图标  
        /// </summary>  
        None = 0,
        /// <summary>  
        /// 错误  
        /// </summary>  
        Error = 1,
        /// <summary>  
        /// 询问  
        /// </summary>  
        Question = 2,
        /// <summary>  
        /// 警告  
        /// </summary>  
        Warning = 3,
        /// <summary>  
        /// 信息  
        /// </summary>  
        Information = 4,
        /// <summary>  
        /// 用户自定义Image  
        /// </summary>  
        UserDefined = 100
    }
}
