/*
 * Shows a picture in a node. The image is kept in the model as a Base64 PNG and decoded into a
 * zooming PictureBox only when needed. MeasureNodeSize scales the picture and adds room for the
 * expand button along the direction the children grow. It then writes the size to the control and
 * the model and calls RefreshInnerLayout, which places the background, picture and buttons in the
 * node's own coordinates. UnloadImage frees the decoded bitmap, and ReloadImage decodes it again
 * from the model string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Business.BusinessModel;
using Business.Enum;
using Common;

namespace GraphicsLayoutHelper.NodeControl
{
    /// <summary>
    /// 图片节点：背景层上显示节点的图片，有子节点时在子节点生长的方向上显示展开按钮
    /// </summary>
    public class MMImageNode : MMBaseNode
    {
        private const int ImagePadding = 4;
        private const int MaxImageSize = 200;
        private static readonly Size DefImageSize = new Size(60, 40);

        public MMImageNode(NodeModel nodeModel, GraphCanvas parentPage, MMBaseNode parentNode)
            : base(nodeModel, parentPage, parentNode)
        {
            BackCtrl = new NormalNodeBackLevel(parentPage, this) { Name = "BackCtrl" };
            ImageCtrl = new PictureBox { Name = "ImageCtrl", SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent };
            ExpandButton = new Label { Name = "ExpandButton", Size = new Size(14, 14), TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, Visible = false };
            // Kept for PageRotateMgr, which scales them with the node; the page's own add buttons
            // are the ones shown on hover.
            AddNormalNodeBtn = new PictureBox { Name = "AddNormalNodeBtn", Size = new Size(13, 11), BackgroundImage = Properties.Resources.node_add_new_icon, BackgroundImageLayout = ImageLayout.Stretch, Visible = false };
            AddNoteNodeBtn = new PictureBox { Name = "AddNoteNodeBtn", Size = new Size(13, 11), BackgroundImage = Properties.Resources.node_note_icon, BackgroundImageLayout = ImageLayout.Stretch, Visible = false };
            // These controls are added before BackCtrl, so they sit above it in the z-order; the
            // background layer, added last, is drawn behind them.
            Controls.Add(ImageCtrl);
            Controls.Add(ExpandButton);
            Controls.Add(AddNormalNodeBtn);
            Controls.Add(AddNoteNodeBtn);
            Controls.Add(BackCtrl);
            ImageCtrl.MouseEnter += Control_MouseEnter;
            ImageCtrl.MouseClick += (sender, e) => ShowMouseClickBorder();
            // The same toggle is registered as both the action and its undo, because running it a
            // second time restores the previous fold state.
            ExpandButton.Click += (sender, e) => ParentPage.UndoMG.RunAndRegisterUndoAction(ExpandOrCollapseSubNodes, ExpandOrCollapseSubNodes);
            SetSkinAttribute(parentPage.GetSkinMode(), parentPage.GetLayoutName());
        }

        public Control ImageCtrl { get; }
        public Control AddNormalNodeBtn { get; }
        public Control AddNoteNodeBtn { get; }

        /// <summary>
        /// 新插入的图片，需要随模型保存
        /// </summary>
        public bool CanSaveImage { get; set; }

        private Image Image
        {
            // The cast holds because ImageCtrl is always the PictureBox created in the
            // constructor.
            get { return ((PictureBox)ImageCtrl).Image; }
            set { ((PictureBox)ImageCtrl).Image = value; }
        }

        /// <summary>
        /// 从模型加载图片（已加载时不再加载）；refresh为true时重绘
        /// </summary>
        public void LoadImage(bool refresh)
        {
            // Decodes only when no bitmap is held. A new ImageBase64 replaces the shown picture
            // only after UnloadImage has set Image to null.
            if (Image == null && !string.IsNullOrEmpty(NodeModel.ImageBase64))
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(NodeModel.ImageBase64)))
                {
                    Image = new Bitmap(stream);
                }
            }
            if (refresh)
            {
                ImageCtrl.Invalidate();
            }
        }

        /// <summary>
        /// 从文件加载图片；文件不是图片时返回false
        /// </summary>
        public bool LoadImageFromPath(string path)
        {
            Image image;
            try
            {
                // Image.FromFile throws OutOfMemoryException for a file that is not a valid image
                // format; that case and ArgumentException are reported as false.
                image = System.Drawing.Image.FromFile(path);
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            // The file image can be disposed here because LoadImageFromImage copies it into a new
            // Bitmap; disposing also releases the file that FromFile keeps open.
            using (image)
            {
                LoadImageFromImage(image);
            }
            return true;
        }

        public void LoadImageFromImage(Image image)
        {
            // Copies the argument so that the caller may dispose its own image afterwards.
            Image = new Bitmap(image);
            using (MemoryStream stream = new MemoryStream())
            {
                Image.Save(stream, ImageFormat.Png);
                NodeModel.ImageBase64 = Convert.ToBase64String(stream.ToArray());
            }
            // The stored size is reset to (0, 0); MeasureNodeSize writes the real size back.
            NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
        }

        /// <summary>
        /// 图片按比例缩到200以内，四周留边，有子节点时加上展开按钮区域
        /// </summary>
        public override void MeasureNodeSize()
        {
            LoadImage(false);
            Size image = Image == null ? DefImageSize : Image.Size;
            // Example: a 400x100 picture gives scale = min(1, 0.5, 2) = 0.5, so 200x50 plus 8 of
            // padding is 208x58. A 60x40 picture keeps scale 1 and becomes 68x48; pictures are
            // never enlarged.
            double scale = Math.Min(1.0, Math.Min((double)MaxImageSize / image.Width, (double)MaxImageSize / image.Height));
            int width = (int)(image.Width * scale) + ImagePadding * 2;
            int height = (int)(image.Height * scale) + ImagePadding * 2;
            // The strip is added below the content in a vertical layout and beside it otherwise,
            // matching where RefreshInnerLayout puts the button.
            if (HasExpandStrip)
            {
                if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
                {
                    height += ExpandStripSize;
                }
                else
                {
                    width += ExpandStripSize;
                }
            }
            Size = new Size(width, height);
            NodeModel.NodeSize = new KeyValuePair<int, int>(width, height);
            RefreshInnerLayout();
        }

        public override void RefreshInnerLayout()
        {
            Rectangle content = GetContentBounds();
            // Subtracting the node's own location turns the content bounds into coordinates inside
            // this node, where its child controls live.
            content.Offset(-Left, -Top);
            BackCtrl.Bounds = content;
            ImageCtrl.Bounds = Rectangle.Inflate(content, -ImagePadding, -ImagePadding);
            AddNoteNodeBtn.Location = new Point(content.X + 2, content.Bottom - AddNoteNodeBtn.Height - 2);
            AddNormalNodeBtn.Location = new Point(content.Right - AddNormalNodeBtn.Width - 2, content.Bottom - AddNormalNodeBtn.Height - 2);

            int size = ExpandButton.Width;
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                // Centred 1 px below the content. For example, a content width of 68 and a button
                // of 14 give x = content.X + 27.
                ExpandButton.Location = new Point(content.X + (content.Width - size) / 2, content.Bottom + 1);
            }
            else
            {
                // Nodes on the left side grow leftwards, so their button goes 1 px to the left of
                // the content; other nodes have it 1 px to the right.
                int x = IsOnLeftSide ? content.X - size - 1 : content.Right + 1;
                ExpandButton.Location = new Point(x, content.Y + (content.Height - size) / 2);
            }
            ExpandButton.Text = Folded ? "+" : "-";
            ExpandButton.Visible = HasExpandStrip;
        }

        /// <summary>
        /// 记录节点及其内部控件的原始位置和大小，PageRotateMgr按比例缩放它们
        /// </summary>
        public override Dictionary<string, string> RecordOrgCtrlInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            // Entries are keyed by each control's Name, so a control with a repeated Name
            // overwrites the earlier entry.
            foreach (Control ctrl in new[] { this, BackCtrl, ImageCtrl, AddNormalNodeBtn, AddNoteNodeBtn, ExpandButton })
            {
                info[ctrl.Name] = Util.GetCtrlInfoStr(ctrl, null);
            }
            return info;
        }

        public override void UnloadImage()
        {
            // The bitmap is disposed and then cleared, which also lets LoadImage decode it again
            // from NodeModel.ImageBase64.
            Image?.Dispose();
            Image = null;
            base.UnloadImage();
        }

        public override void ReloadImage()
        {
            LoadImage(true);
            base.ReloadImage();
        }
    }
}
