namespace JalmeRix.AutoUpdate
{
    partial class Update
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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label_msg = new System.Windows.Forms.Label();
            this.Button_Exit = new System.Windows.Forms.Button();
            this.alLoadingProgress = new AlSkin.AlControl.AlLoadingProgress();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_msg
            // 
            this.label_msg.AutoSize = true;
            this.label_msg.BackColor = System.Drawing.Color.White;
            this.label_msg.Location = new System.Drawing.Point(3, 0);
            this.label_msg.Name = "label_msg";
            this.label_msg.Size = new System.Drawing.Size(173, 12);
            this.label_msg.TabIndex = 2;
            this.label_msg.Text = "正在执行更新程序，请稍候……";
            // 
            // Button_Exit
            // 
            this.Button_Exit.BackColor = System.Drawing.Color.Transparent;
            this.Button_Exit.Location = new System.Drawing.Point(326, 238);
            this.Button_Exit.Name = "Button_Exit";
            this.Button_Exit.Size = new System.Drawing.Size(75, 23);
            this.Button_Exit.TabIndex = 4;
            this.Button_Exit.Text = "重新启动";
            this.Button_Exit.UseVisualStyleBackColor = false;
            this.Button_Exit.Click += new System.EventHandler(this.Button_Exit_Click);
            // 
            // alLoadingProgress
            // 
            this.alLoadingProgress.BackColor = System.Drawing.Color.Transparent;
            this.alLoadingProgress.BaseColor = System.Drawing.Color.Olive;
            this.alLoadingProgress.Location = new System.Drawing.Point(51, 60);
            this.alLoadingProgress.Name = "alLoadingProgress";
            this.alLoadingProgress.Size = new System.Drawing.Size(60, 60);
            this.alLoadingProgress.TabIndex = 6;
            this.alLoadingProgress.Text = "alLoadingProgress";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.Controls.Add(this.label_msg);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(127, 84);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(263, 117);
            this.flowLayoutPanel1.TabIndex = 7;
            // 
            // Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(417, 271);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.alLoadingProgress);
            this.Controls.Add(this.Button_Exit);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Update";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "欢迎使用自动更新向导";
            this.Load += new System.EventHandler(this.Update_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label_msg;
        private System.Windows.Forms.Button Button_Exit;
        private AlSkin.AlControl.AlLoadingProgress alLoadingProgress;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
