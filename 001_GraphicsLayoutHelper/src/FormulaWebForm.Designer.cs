using Common;
using CCWin;
namespace GraphicsLayoutHelper
{
    partial class FormulaWebForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormulaWebForm));
            this.Button_Finished = new CCWin.SkinControl.SkinButton();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox_Q = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.WebBrowser = new System.Windows.Forms.WebBrowser();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Q)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Button_Finished
            // 
            this.Button_Finished.BackColor = System.Drawing.Color.Transparent;
            this.Button_Finished.BaseColor = System.Drawing.Color.FromArgb(32, 178, 255);
            this.Button_Finished.BorderColor = System.Drawing.Color.FromArgb(32, 178, 255);
            this.Button_Finished.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.Button_Finished.DownBack = null;
            this.Button_Finished.FadeGlow = false;
            this.Button_Finished.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Button_Finished.ForeColor = System.Drawing.Color.White;
            this.Button_Finished.IsDrawBorder = false;
            this.Button_Finished.IsDrawGlass = false;
            this.Button_Finished.Location = new System.Drawing.Point(10, 1);
            this.Button_Finished.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Button_Finished.MouseBack = null;
            this.Button_Finished.Name = "Button_Finished";
            this.Button_Finished.NormlBack = null;
            this.Button_Finished.Size = new System.Drawing.Size(60, 24);
            this.Button_Finished.TabIndex = 1;
            this.Button_Finished.Text = "完成";
            this.Button_Finished.UseVisualStyleBackColor = false;
            this.Button_Finished.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Button_Finished_MouseClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label1.Location = new System.Drawing.Point(232, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "公式输入";
            // 
            // pictureBox_Q
            // 
            this.pictureBox_Q.Image = global::GraphicsLayoutHelper.Properties.Resources.notice_icon;
            this.pictureBox_Q.Location = new System.Drawing.Point(287, 5);
            this.pictureBox_Q.Name = "pictureBox_Q";
            this.pictureBox_Q.Size = new System.Drawing.Size(14, 14);
            this.pictureBox_Q.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox_Q.TabIndex = 3;
            this.pictureBox_Q.TabStop = false;
            this.pictureBox_Q.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Q_MouseClick);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.Button_Finished);
            this.panel1.Controls.Add(this.pictureBox_Q);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(578, 26);
            this.panel1.TabIndex = 4;
            // 
            // WebBrowser
            // 
            this.WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowser.Location = new System.Drawing.Point(0, 26);
            this.WebBrowser.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.WebBrowser.MinimumSize = new System.Drawing.Size(23, 28);
            this.WebBrowser.Name = "WebBrowser";
            this.WebBrowser.ScrollBarsEnabled = false;
            this.WebBrowser.Size = new System.Drawing.Size(578, 730);
            this.WebBrowser.TabIndex = 5;
            // 
            // FormulaWebForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightGray;
            this.ClientSize = new System.Drawing.Size(578, 756);
            this.Controls.Add(this.WebBrowser);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormulaWebForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Q)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private CCWin.SkinControl.SkinButton Button_Finished;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox_Q;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.WebBrowser WebBrowser;
        public MMBaseNode TargetNode { get; set; }
    }
}
