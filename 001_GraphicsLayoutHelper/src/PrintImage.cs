/*
 * Holds one rendered print page together with the id of the node it shows, that node's depth level
 * and the page number assigned later, which stays 0 until numbering runs.
 */
using System.Drawing;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 打印图片
    /// </summary>
    public class PrintImage
    {
        public PrintImage(string nodeId, int level, Image img)
        {
            ResImg = img;
            TargetNodeId = nodeId;
            Level = level;
        }

        public int Level { get; set; }

        public string TargetNodeId { get; set; }

        public Image ResImg { get; set; }

        public int PageNumber { get; set; }

        /// <summary>
        /// Width and Height read through to the image and are 0 when there is none.
        /// </summary>
        public int Width
        {
            get
            {
                if (ResImg != null)
                {
                    return ResImg.Width;
                }

                return 0;
            }
        }

        public int Height
        {
            get
            {
                if (ResImg != null)
                {
                    return ResImg.Height;
                }

                return 0;
            }
        }
    }
}
