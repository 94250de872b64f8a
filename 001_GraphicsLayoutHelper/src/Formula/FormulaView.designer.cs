namespace GraphicsLayoutHelper.Formula {
    partial class FormulaView {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.FormPanel = new System.Windows.Forms.Panel();
            this.BorderPanel = new System.Windows.Forms.Panel();
            this.webPanel = new System.Windows.Forms.Panel();
            this.formulaWebBrowser = new System.Windows.Forms.WebBrowser();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.FormPanel.SuspendLayout();
            this.BorderPanel.SuspendLayout();
            this.webPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // FormPanel
            // 
            this.FormPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FormPanel.AutoSize = true;
            this.FormPanel.BackColor = System.Drawing.Color.Transparent;
            this.FormPanel.Controls.Add(this.BorderPanel);
            this.FormPanel.Controls.Add(this.panel1);
            this.FormPanel.Location = new System.Drawing.Point(0, 0);
            this.FormPanel.Margin = new System.Windows.Forms.Padding(0);
            this.FormPanel.Name = "FormPanel";
            this.FormPanel.Padding = new System.Windows.Forms.Padding(1);
            this.FormPanel.Size = new System.Drawing.Size(800, 450);
            this.FormPanel.TabIndex = 1;
            // 
            // BorderPanel
            // 
            this.BorderPanel.BackColor = System.Drawing.Color.Transparent;
            this.BorderPanel.Controls.Add(this.webPanel);
            this.BorderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BorderPanel.Location = new System.Drawing.Point(1, 14);
            this.BorderPanel.Name = "BorderPanel";
            this.BorderPanel.Padding = new System.Windows.Forms.Padding(1);
            this.BorderPanel.Size = new System.Drawing.Size(798, 435);
            this.BorderPanel.TabIndex = 3;
            // 
            // webPanel
            // 
            this.webPanel.AutoSize = true;
            this.webPanel.BackColor = System.Drawing.Color.Transparent;
            this.webPanel.Controls.Add(this.formulaWebBrowser);
            this.webPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webPanel.Location = new System.Drawing.Point(1, 1);
            this.webPanel.Name = "webPanel";
            this.webPanel.Size = new System.Drawing.Size(796, 433);
            this.webPanel.TabIndex = 2;
            // 
            // formulaWebBrowser
            // 
            this.formulaWebBrowser.AllowWebBrowserDrop = false;
            this.formulaWebBrowser.IsWebBrowserContextMenuEnabled = false;
            this.formulaWebBrowser.Location = new System.Drawing.Point(21, 83);
            this.formulaWebBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.formulaWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.formulaWebBrowser.Name = "formulaWebBrowser";
            this.formulaWebBrowser.ScrollBarsEnabled = false;
            this.formulaWebBrowser.Size = new System.Drawing.Size(679, 161);
            this.formulaWebBrowser.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(798, 13);
            this.panel1.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = global::GraphicsLayoutHelper.Properties.Resources.node_formula_icon;
            this.pictureBox1.InitialImage = global::GraphicsLayoutHelper.Properties.Resources.node_formula_icon;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(15, 13);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // FormulaView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.FormPanel);
            this.Name = "FormulaView";
            this.Size = new System.Drawing.Size(800, 450);
            this.FormPanel.ResumeLayout(false);
            this.BorderPanel.ResumeLayout(false);
            this.BorderPanel.PerformLayout();
            this.webPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel FormPanel;
        private System.Windows.Forms.WebBrowser formulaWebBrowser;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel BorderPanel;
        private System.Windows.Forms.Panel webPanel;
    }
}
