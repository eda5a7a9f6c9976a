namespace brirolio.cron2.jcp {
    partial class Frame {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frame));
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonControl = new System.Windows.Forms.Button();
            this.mainPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.labelCaption = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonControl);
            this.panel1.Controls.Add(this.mainPanel);
            this.panel1.Controls.Add(this.labelCaption);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(145, 125);
            this.panel1.TabIndex = 0;
            // 
            // buttonControl
            // 
            this.buttonControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonControl.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.buttonControl.FlatAppearance.BorderSize = 0;
            this.buttonControl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonControl.Image = ((System.Drawing.Image)(resources.GetObject("buttonControl.Image")));
            this.buttonControl.Location = new System.Drawing.Point(126, -1);
            this.buttonControl.Name = "buttonControl";
            this.buttonControl.Size = new System.Drawing.Size(20, 20);
            this.buttonControl.TabIndex = 2;
            this.buttonControl.UseVisualStyleBackColor = false;
            this.buttonControl.Click += new System.EventHandler(this.buttonControl_Click);
            // 
            // mainPanel
            // 
            this.mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainPanel.AutoSize = true;
            this.mainPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.mainPanel.Location = new System.Drawing.Point(0, 19);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(145, 108);
            this.mainPanel.TabIndex = 1;
            this.mainPanel.WrapContents = false;
            // 
            // labelCaption
            // 
            this.labelCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCaption.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.labelCaption.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labelCaption.Location = new System.Drawing.Point(-1, -1);
            this.labelCaption.Name = "labelCaption";
            this.labelCaption.Size = new System.Drawing.Size(147, 20);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "LABEL";
            this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Frame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "Frame";
            this.Size = new System.Drawing.Size(145, 125);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.Frame_ControlAdded);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Label labelCaption;
        public System.Windows.Forms.FlowLayoutPanel mainPanel;
        private System.Windows.Forms.Button buttonControl;
    }
}
