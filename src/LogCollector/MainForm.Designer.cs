namespace Zalbevan.LogCollector
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.buttonCollect = new System.Windows.Forms.Button();
            this.checkBoxIncludeSystemInformation = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonCollect
            // 
            this.buttonCollect.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCollect.Location = new System.Drawing.Point(39, 57);
            this.buttonCollect.Name = "buttonCollect";
            this.buttonCollect.Size = new System.Drawing.Size(294, 88);
            this.buttonCollect.TabIndex = 0;
            this.buttonCollect.Text = "Collect Log Files";
            this.buttonCollect.UseVisualStyleBackColor = true;
            this.buttonCollect.Click += new System.EventHandler(this.buttonCollect_Click);
            // 
            // checkBoxIncludeSystemInformation
            // 
            this.checkBoxIncludeSystemInformation.AutoSize = true;
            this.checkBoxIncludeSystemInformation.Checked = true;
            this.checkBoxIncludeSystemInformation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxIncludeSystemInformation.Location = new System.Drawing.Point(39, 167);
            this.checkBoxIncludeSystemInformation.Name = "checkBoxIncludeSystemInformation";
            this.checkBoxIncludeSystemInformation.Size = new System.Drawing.Size(294, 17);
            this.checkBoxIncludeSystemInformation.TabIndex = 4;
            this.checkBoxIncludeSystemInformation.Text = "Help Zalbevan support by collecting system information";
            this.checkBoxIncludeSystemInformation.UseVisualStyleBackColor = true;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 253);
            this.Controls.Add(this.checkBoxIncludeSystemInformation);
            this.Controls.Add(this.buttonCollect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "DrariNo";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonCollect;
        private System.Windows.Forms.CheckBox checkBoxIncludeSystemInformation;
    }
}
