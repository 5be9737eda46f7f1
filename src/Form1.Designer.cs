namespace RalteTec
{
    partial class Form1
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
            this.lbSia = new System.Windows.Forms.Label();
            this.lbAc = new System.Windows.Forms.Label();
            this.tbEvent = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lbSia
            // 
            this.lbSia.AutoSize = true;
            this.lbSia.Location = new System.Drawing.Point(12, 9);
            this.lbSia.Name = "lbSia";
            this.lbSia.Text = "SIA listen";
            // 
            // lbAc
            // 
            this.lbAc.AutoSize = true;
            this.lbAc.Location = new System.Drawing.Point(200, 9);
            this.lbAc.Name = "lbAc";
            this.lbAc.Text = "Alarm Center";
            // 
            // tbEvent
            // 
            this.tbEvent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbEvent.Location = new System.Drawing.Point(12, 32);
            this.tbEvent.Multiline = true;
            this.tbEvent.Name = "tbEvent";
            this.tbEvent.ReadOnly = true;
            this.tbEvent.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbEvent.Size = new System.Drawing.Size(560, 317);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.lbSia);
            this.Controls.Add(this.lbAc);
            this.Controls.Add(this.tbEvent);
            this.Name = "Form1";
            this.Text = "SIA Converter";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbSia;
        private System.Windows.Forms.Label lbAc;
        private System.Windows.Forms.TextBox tbEvent;
    }
}
