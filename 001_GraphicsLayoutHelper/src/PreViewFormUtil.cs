/*
 * Builds two small dark popup windows with a rounded background for the print flow. One is a wait
 * notice with a loading icon; the other shows the print form's message with a close image. Each
 * method measures its text to size the window, then hooks PopForm callbacks. The layout callback
 * hands over a rectangle that the draw or mouse callback uses afterwards.
 */
using Common;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Business.Mind;
using GraphicsLayoutHelper.Properties;
namespace GraphicsLayoutHelper
{
    public class PreViewFormUtil
    {
        private PrintImage _printImage;

        private MutiPrintForm _influencedWindow;

        private bool _isShowSignWatermar;


        public PreViewFormUtil(PrintImage printImage, MutiPrintForm printform,bool isShowSignWatermar)
        {
            _printImage = printImage;
            _influencedWindow = printform;
            _isShowSignWatermar = isShowSignWatermar;
        }

        public PopForm GetPreViewForm()
        {
            int round = 14;

            Font tipFont = new Font("微软雅黑", 14, FontStyle.Regular);
            Size tipSize =  Util.MeasureString("生成预览图中...", tipFont);

            int paddingLeft = 20;
            Size iconSize = Resources.loading_node_icon.Size;
            int horSpace = 5;
            int horPadding = 2;
            // Width is left padding, icon, gap, text and twice the side padding; e.g. a 32 px icon
            // and 130 px text give 20+32+5+130+4 = 191.
            int width = paddingLeft + iconSize.Width + horSpace + tipSize.Width + horPadding*2;
            int height = 80;

            PopForm popForm = new PopForm(width,height);
            GraphicsPath bgRect = Util.GetRoundRectanglePath(new Rectangle(0,0,width,height),round);
            Rectangle maskInfo = new Rectangle();
            // Until this callback runs, maskInfo stays all zero, so the icon would be drawn at the
            // window's top-left corner.
            popForm.ChangeLayoutCallBackHandler += (rect) =>
            {
                maskInfo = rect;
            };

            popForm.DrawMaskCallBackHander += (mp) =>
            {
                int x = maskInfo.X;
                int y = maskInfo.Y;
                int iconWidth = maskInfo.Width;
                int iconHeight = maskInfo.Height;

                mp.SmoothingMode = SmoothingMode.AntiAlias;
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(67,67,68)))
                    mp.FillPath(brush,bgRect);

                mp.DrawImage(Resources.loading_node_icon,new Point(x,y));

                // The text's x is fixed from paddingLeft and the icon's width, not from maskInfo,
                // and its y centres the measured text height in the 80 px window.
                Font font = new Font("微软雅黑", 14, FontStyle.Regular);

                using (SolidBrush brush = new SolidBrush(Color.White))
                    mp.DrawString("生成预览图中...", font, brush,  new PointF(paddingLeft + iconSize.Width + horSpace,(height - tipSize.Height)/2));
                font.Dispose();
            };

            return popForm;
        }

        public PopForm GetScanccessfulPop()
        {
            int round = 10;


            int paddingLeft = 20; 

            Font tipFont = new Font("微软雅黑", 14);
            string tipText = Resource.PrintErrorInfoPrefix + _influencedWindow.MsgInfo;
            Size tipSize = Util.MeasureString(tipText, tipFont);

            Size iconSize = Resources.scan_icon2.Size;
            int horSpace = 8;
            int horPadding = 20;
            // Only a third of the icon's width is reserved, e.g. a 60 px icon adds 20 px plus the
            // 8 px gap; the icon's y uses a third of its height the same way.
            int width = paddingLeft +  (iconSize.Width / 3 + horSpace + tipSize.Width + horPadding * 2);
            int height = 80;


            Point iconPoint = new Point(paddingLeft, (height - iconSize.Height / 3) / 2);
            Font font = new Font("微软雅黑", 14, FontStyle.Regular);
            PopForm popForm = new PopForm(width,height);
           
            GraphicsPath bgRect = Util.GetRoundRectanglePath(new Rectangle(0,0,width,height),round);
            bool cilckClose = false;

            Rectangle closeRect = new Rectangle();

            // A click closes the popup only inside closeRect; before the layout callback sets it,
            // closeRect is empty and Contains returns false for every point.
            popForm.MouseDownCallBackHander += (v) =>
            {
                if(closeRect.Contains(v))
                {
                    cilckClose = true;
                    popForm.Close();
                }
            };

            popForm.ChangeLayoutCallBackHandler += (rect) =>
            {
                popForm.TopMost = true;
                closeRect = rect;
            };

            popForm.DrawMaskCallBackHander += (mp) =>
            {
                mp.SmoothingMode = SmoothingMode.AntiAlias;
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(67,67,68)))
                    mp.FillPath(brush,bgRect);

                mp.DrawImage(Resources.scan_icon2,iconPoint);
                using (SolidBrush brush = new SolidBrush(Color.White))
                    mp.DrawString(tipText, font, brush, new PointF(paddingLeft + iconSize.Width/3 + horSpace, (height - tipSize.Height) / 2));

                mp.DrawImage(Resources.PreView_Ok, closeRect);
            };


            return popForm;
           
        }
    }
}
