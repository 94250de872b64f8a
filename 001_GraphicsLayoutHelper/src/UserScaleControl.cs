/*
 * Provides a small zoom toolbar for a GraphCanvas. The enlarge and narrow picture buttons step the
 * canvas's RotateRatio up or down by 0.2, within the range 0.2 to 1.0. Each button's Enabled flag
 * carries the state: a click turns the opposite button back on and turns its own button off at a
 * limit. The EnabledChanged handlers react to that flag by swapping in the normal or disabled
 * icon. Hover handlers tint a button light gray, and leave handlers restore the panel's color.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GraphicsLayoutHelper
{
    public class UserScaleControl : UserControl
    {
        /// <summary>
        /// Canvas whose RotateRatio the zoom buttons read and write; it is assigned after
        /// InitializeComponent and only used inside click handlers.
        /// </summary>
        private GraphCanvas graph;

        /// <summary>
        /// Zoom range and increment: starting at 1.0, narrow clicks give 0.8, 0.6, 0.4, then about
        /// 0.2, so there are five levels in all.
        /// </summary>
        private const float MaxScale = 1.0f;
        private const float MinScale = 0.2f;
        private const float Step = 0.2f;
        private System.ComponentModel.IContainer components;
        public Panel Panel_EnlargeAnNarrowTool;
        private PictureBox pictureBtn_Next;
        private PictureBox pictureBtn_Pre;
        private PictureBox pictureBtn_Narrow;
        private PictureBox pictureBtn_Enlarge;

        public UserScaleControl(GraphCanvas graphCanvas)
        {
            // This must run first because it creates the buttons; it leaves Narrow enabled and
            // Enlarge, Pre and Next disabled, so zooming can only begin by narrowing.
            InitializeComponent();
            graph = graphCanvas;
        }

        private void pictureBtn_Enlarge_Click(object sender, EventArgs e)
        {
            //放大
            pictureBtn_Narrow.Enabled = true;
            // The button is disabled one click late: from 0.8 a click reaches 1.0 and leaves it
            // enabled, and only the next click, seeing 1.0, resets the ratio to 1 and disables it.
            // A disabled PictureBox raises no Click, so enlarging stops until a narrow click
            // re-enables it.
            if (graph.RotateRatio >= MaxScale)
            {
                graph.RotateRatio = 1;
                this.pictureBtn_Enlarge.Enabled = false;
            }
            else
            {
                graph.RotateRatio += Step;
                this.pictureBtn_Enlarge.Enabled = true;
            }
        }

        private void pictureBtn_Enlarge_EnabledChanged(object sender, EventArgs e)
        {
            // Each change of Enabled made by the click handlers lands here, so the icon follows
            // whether the button can be clicked; the starting image comes from the designer
            // resources instead.
            if (this.pictureBtn_Enlarge.Enabled)
                this.pictureBtn_Enlarge.Image = GraphicsLayoutHelper.Properties.Resources.tool_magnifier_enlarge_icon;

            else
                this.pictureBtn_Enlarge.Image = GraphicsLayoutHelper.Properties.Resources.tool_magnifier_enlarge_icon_disable;
        }

        private void pictureBtn_Enlarge_MouseHover(object sender, EventArgs e)
        {
            this.pictureBtn_Enlarge.BackColor = Color.LightGray;
        }

        private void pictureBtn_Enlarge_MouseLeave(object sender, EventArgs e)
        {
            // Restores the panel's background; all four buttons share this parent, which is why
            // the other leave handlers can read the color through pictureBtn_Enlarge.
            this.pictureBtn_Enlarge.BackColor = this.pictureBtn_Enlarge.Parent.BackColor;
        }

        private void pictureBtn_Narrow_Click(object sender, EventArgs e)
        {
            //缩小
            this.pictureBtn_Enlarge.Enabled = true;
            // Rounded, because four float steps of 0.2 from 1.0 leave 0.20000003.
            if (Math.Round(this.graph.RotateRatio, 2) <= MinScale)
            {
                // The ratio is set to exactly MinScale, so float drift from repeated subtraction
                // is discarded; as with enlarging, the button disables on the click after the
                // limit is reached.
                this.graph.RotateRatio = MinScale;
                this.pictureBtn_Narrow.Enabled = false;
            }
            else
            {
                this.graph.RotateRatio -= Step;
                this.pictureBtn_Narrow.Enabled = true;
            }
        }

        private void pictureBtn_Narrow_MouseHover(object sender, EventArgs e)
        {
            this.pictureBtn_Narrow.BackColor = Color.LightGray;
        }

        private void pictureBtn_Narrow_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBtn_Narrow.BackColor = this.pictureBtn_Enlarge.Parent.BackColor;
        }

        private void pictureBtn_Narrow_EnabledChanged(object sender, EventArgs e)
        {
            if (this.pictureBtn_Narrow.Enabled)
                this.pictureBtn_Narrow.Image = GraphicsLayoutHelper.Properties.Resources.tool_magnifier_narrow_icon;

            else
                this.pictureBtn_Narrow.Image = GraphicsLayoutHelper.Properties.Resources.tool_magnifier_narrow_icon_disable;
        }

        private void pictureBtn_Pre_Click(object sender, EventArgs e)
        {

        }

        private void pictureBtn_Pre_MouseHover(object sender, EventArgs e)
        {
            this.pictureBtn_Pre.BackColor = Color.LightGray;
        }

        private void pictureBtn_Pre_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBtn_Pre.BackColor = this.pictureBtn_Enlarge.Parent.BackColor;
        }

        private void pictureBtn_Pre_EnabledChanged(object sender, EventArgs e)
        {
            // Pre and Next start disabled in the designer, so these handlers only run if some
            // other code enables them.
            if (this.pictureBtn_Pre.Enabled)
                this.pictureBtn_Pre.Image = GraphicsLayoutHelper.Properties.Resources.tool_map_before_icon;

            else
                this.pictureBtn_Pre.Image = GraphicsLayoutHelper.Properties.Resources.tool_map_before_icon_disable;
        }


        private void pictureBtn_Next_Click(object sender, EventArgs e)
        {

        }

        private void pictureBtn_Next_EnabledChanged(object sender, EventArgs e)
        {
            if (this.pictureBtn_Next.Enabled)
                this.pictureBtn_Next.Image = GraphicsLayoutHelper.Properties.Resources.tool_map_next_icon;

            else
                this.pictureBtn_Next.Image = GraphicsLayoutHelper.Properties.Resources.tool_map_next_icon_disable;
        }

        private void pictureBtn_Next_MouseHover(object sender, EventArgs e)
        {
            this.pictureBtn_Next.BackColor = Color.LightGray;
        }

        private void pictureBtn_Next_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBtn_Next.BackColor = this.pictureBtn_Enlarge.Parent.BackColor;
        }

        #region 设计器生成的代码
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components holds only container-owned designer components; base.Dispose then
            // releases the control itself along with its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserScaleControl));
            this.Panel_EnlargeAnNarrowTool = new System.Windows.Forms.Panel();
            this.pictureBtn_Next = new System.Windows.Forms.PictureBox();
            this.pictureBtn_Pre = new System.Windows.Forms.PictureBox();
            this.pictureBtn_Narrow = new System.Windows.Forms.PictureBox();
            this.pictureBtn_Enlarge = new System.Windows.Forms.PictureBox();
            this.Panel_EnlargeAnNarrowTool.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Next)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Pre)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Narrow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Enlarge)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel_EnlargeAnNarrowTool
            // 
            this.Panel_EnlargeAnNarrowTool.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(248)))), ((int)(((byte)(250)))));
            this.Panel_EnlargeAnNarrowTool.Controls.Add(this.pictureBtn_Next);
            this.Panel_EnlargeAnNarrowTool.Controls.Add(this.pictureBtn_Pre);
            this.Panel_EnlargeAnNarrowTool.Controls.Add(this.pictureBtn_Narrow);
            this.Panel_EnlargeAnNarrowTool.Controls.Add(this.pictureBtn_Enlarge);
            this.Panel_EnlargeAnNarrowTool.Location = new System.Drawing.Point(0, 0);
            this.Panel_EnlargeAnNarrowTool.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Panel_EnlargeAnNarrowTool.Name = "Panel_EnlargeAnNarrowTool";
            this.Panel_EnlargeAnNarrowTool.Size = new System.Drawing.Size(160, 24);
            this.Panel_EnlargeAnNarrowTool.TabIndex = 3;
            // 
            // pictureBtn_Next
            // 
            this.pictureBtn_Next.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBtn_Next.Enabled = false;
            this.pictureBtn_Next.Image = ((System.Drawing.Image)(resources.GetObject("pictureBtn_Next.Image")));
            this.pictureBtn_Next.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBtn_Next.Location = new System.Drawing.Point(120, 0);
            this.pictureBtn_Next.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBtn_Next.Name = "pictureBtn_Next";
            this.pictureBtn_Next.Size = new System.Drawing.Size(40, 24);
            this.pictureBtn_Next.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBtn_Next.TabIndex = 3;
            this.pictureBtn_Next.TabStop = false;
            this.pictureBtn_Next.EnabledChanged += new System.EventHandler(this.pictureBtn_Next_EnabledChanged);
            this.pictureBtn_Next.Click += new System.EventHandler(this.pictureBtn_Next_Click);
            this.pictureBtn_Next.MouseLeave += new System.EventHandler(this.pictureBtn_Next_MouseLeave);
            this.pictureBtn_Next.MouseHover += new System.EventHandler(this.pictureBtn_Next_MouseHover);
            // 
            // pictureBtn_Pre
            // 
            this.pictureBtn_Pre.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBtn_Pre.Enabled = false;
            this.pictureBtn_Pre.Image = ((System.Drawing.Image)(resources.GetObject("pictureBtn_Pre.Image")));
            this.pictureBtn_Pre.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBtn_Pre.Location = new System.Drawing.Point(80, 0);
            this.pictureBtn_Pre.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBtn_Pre.Name = "pictureBtn_Pre";
            this.pictureBtn_Pre.Size = new System.Drawing.Size(40, 24);
            this.pictureBtn_Pre.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBtn_Pre.TabIndex = 2;
            this.pictureBtn_Pre.TabStop = false;
            this.pictureBtn_Pre.EnabledChanged += new System.EventHandler(this.pictureBtn_Pre_EnabledChanged);
            this.pictureBtn_Pre.Click += new System.EventHandler(this.pictureBtn_Pre_Click);
            this.pictureBtn_Pre.MouseLeave += new System.EventHandler(this.pictureBtn_Pre_MouseLeave);
            this.pictureBtn_Pre.MouseHover += new System.EventHandler(this.pictureBtn_Pre_MouseHover);
            // 
            // pictureBtn_Narrow
            // 
            this.pictureBtn_Narrow.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBtn_Narrow.Image = ((System.Drawing.Image)(resources.GetObject("pictureBtn_Narrow.Image")));
            this.pictureBtn_Narrow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBtn_Narrow.Location = new System.Drawing.Point(40, 0);
            this.pictureBtn_Narrow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBtn_Narrow.Name = "pictureBtn_Narrow";
            this.pictureBtn_Narrow.Size = new System.Drawing.Size(40, 24);
            this.pictureBtn_Narrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBtn_Narrow.TabIndex = 1;
            this.pictureBtn_Narrow.TabStop = false;
            this.pictureBtn_Narrow.EnabledChanged += new System.EventHandler(this.pictureBtn_Narrow_EnabledChanged);
            this.pictureBtn_Narrow.Click += new System.EventHandler(this.pictureBtn_Narrow_Click);
            this.pictureBtn_Narrow.MouseLeave += new System.EventHandler(this.pictureBtn_Narrow_MouseLeave);
            this.pictureBtn_Narrow.MouseHover += new System.EventHandler(this.pictureBtn_Narrow_MouseHover);
            // 
            // pictureBtn_Enlarge
            // 
            this.pictureBtn_Enlarge.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBtn_Enlarge.Enabled = false;
            this.pictureBtn_Enlarge.Image = ((System.Drawing.Image)(resources.GetObject("pictureBtn_Enlarge.Image")));
            this.pictureBtn_Enlarge.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBtn_Enlarge.Location = new System.Drawing.Point(0, 0);
            this.pictureBtn_Enlarge.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBtn_Enlarge.Name = "pictureBtn_Enlarge";
            this.pictureBtn_Enlarge.Size = new System.Drawing.Size(40, 24);
            this.pictureBtn_Enlarge.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBtn_Enlarge.TabIndex = 0;
            this.pictureBtn_Enlarge.TabStop = false;
            this.pictureBtn_Enlarge.EnabledChanged += new System.EventHandler(this.pictureBtn_Enlarge_EnabledChanged);
            this.pictureBtn_Enlarge.Click += new System.EventHandler(this.pictureBtn_Enlarge_Click);
            this.pictureBtn_Enlarge.MouseLeave += new System.EventHandler(this.pictureBtn_Enlarge_MouseLeave);
            this.pictureBtn_Enlarge.MouseHover += new System.EventHandler(this.pictureBtn_Enlarge_MouseHover);
            // 
            // UserScaleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Panel_EnlargeAnNarrowTool);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UserScaleControl";
            this.Size = new System.Drawing.Size(160, 24);
            try
            {
                this.Panel_EnlargeAnNarrowTool.ResumeLayout(false);
            }
            catch
            {
            }
            this.Panel_EnlargeAnNarrowTool.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Next)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Pre)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Narrow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBtn_Enlarge)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion
}
