namespace brirolio.lib.wf.controls
{
    partial class ChooseLabelsControl
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonLabels = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonLabels
            // 
            this.buttonLabels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLabels.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonLabels.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonLabels.Location = new System.Drawing.Point(0, 0);
            this.buttonLabels.Name = "buttonLabels";
            this.buttonLabels.Size = new System.Drawing.Size(191, 26);
            this.buttonLabels.TabIndex = 0;
            this.buttonLabels.Text = "Labels";
            this.buttonLabels.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonLabels.UseVisualStyleBackColor = true;
            this.buttonLabels.Click += new System.EventHandler(this.buttonLabels_Click);
            // 
            // ChooseLabelsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonLabels);
            this.Name = "ChooseLabelsControl";
            this.Size = new System.Drawing.Size(191, 26);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonLabels;
    }
}
