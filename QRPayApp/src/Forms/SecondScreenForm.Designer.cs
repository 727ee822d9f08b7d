namespace QRPay_App.Forms
{
    partial class SecondScreenForm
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

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.gridBarcode = new System.Windows.Forms.Panel();
            this.lblError = new System.Windows.Forms.Label();
            this.imgScan = new System.Windows.Forms.PictureBox();
            this.imgInfo = new System.Windows.Forms.PictureBox();
            this.imgLogo = new System.Windows.Forms.PictureBox();
            this.pnlAmount = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblAmount = new System.Windows.Forms.Label();
            this.lblCommission = new System.Windows.Forms.Label();
            this.lblTotal = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.gridBarcode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgScan)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
            this.pnlAmount.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pnlAmount);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 740);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 60);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.gridBarcode);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 180);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(600, 560);
            this.panel2.TabIndex = 2;
            // 
            // gridBarcode
            // 
            this.gridBarcode.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridBarcode.BackColor = System.Drawing.Color.Transparent;
            this.gridBarcode.Controls.Add(this.lblError);
            this.gridBarcode.Controls.Add(this.imgScan);
            this.gridBarcode.Controls.Add(this.imgInfo);
            this.gridBarcode.Location = new System.Drawing.Point(0, 0);
            this.gridBarcode.Name = "gridBarcode";
            this.gridBarcode.Size = new System.Drawing.Size(600, 560);
            this.gridBarcode.TabIndex = 0;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.BackColor = System.Drawing.Color.FromArgb(161, 0, 0, 0);
            this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblError.ForeColor = System.Drawing.Color.Transparent;
            this.lblError.Location = new System.Drawing.Point(43, 201);
            this.lblError.MaximumSize = new System.Drawing.Size(600, 0);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(518, 111);
            this.lblError.TabIndex = 2;
            this.lblError.Text = "werwerwerwere asdasd kljlkjlkjlasd lkjlkjasd wrwer asdasd kljlkjlkjlasd lkjlkjasd wrwer";
            // 
            // imgScan
            // 
            this.imgScan.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.imgScan.Image = global::QRPay_App.Properties.Resources.phone_scan;
            this.imgScan.Location = new System.Drawing.Point(250, 460);
            this.imgScan.Name = "imgScan";
            this.imgScan.Size = new System.Drawing.Size(100, 100);
            this.imgScan.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgScan.TabIndex = 1;
            this.imgScan.TabStop = false;
            // 
            // imgInfo
            // 
            this.imgInfo.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.imgInfo.Location = new System.Drawing.Point(100, 33);
            this.imgInfo.Name = "imgInfo";
            this.imgInfo.Size = new System.Drawing.Size(400, 400);
            this.imgInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgInfo.TabIndex = 0;
            this.imgInfo.TabStop = false;
            // 
            // imgLogo
            // 
            this.imgLogo.BackColor = System.Drawing.Color.Black;
            this.imgLogo.Dock = System.Windows.Forms.DockStyle.Top;
            this.imgLogo.Image = global::QRPay_App.Properties.Resources.fenmevio_logo;
            this.imgLogo.Location = new System.Drawing.Point(0, 0);
            this.imgLogo.Name = "imgLogo";
            this.imgLogo.Size = new System.Drawing.Size(600, 180);
            this.imgLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgLogo.TabIndex = 0;
            this.imgLogo.TabStop = false;
            // 
            // pnlAmount
            // 
            this.pnlAmount.Controls.Add(this.lblTotal);
            this.pnlAmount.Controls.Add(this.label4);
            this.pnlAmount.Controls.Add(this.lblCommission);
            this.pnlAmount.Controls.Add(this.lblAmount);
            this.pnlAmount.Controls.Add(this.label2);
            this.pnlAmount.Controls.Add(this.label1);
            this.pnlAmount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAmount.Location = new System.Drawing.Point(0, 0);
            this.pnlAmount.Name = "pnlAmount";
            this.pnlAmount.Size = new System.Drawing.Size(600, 60);
            this.pnlAmount.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "To'lov summasi:";
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(259, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 24);
            this.label2.TabIndex = 1;
            this.label2.Text = "Komissiya:";
            // 
            // lblAmount
            // 
            this.lblAmount.AutoSize = true;
            this.lblAmount.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblAmount.Location = new System.Drawing.Point(2, 31);
            this.lblAmount.Name = "lblAmount";
            this.lblAmount.Size = new System.Drawing.Size(27, 29);
            this.lblAmount.TabIndex = 2;
            this.lblAmount.Text = "0";
            // 
            // lblCommission
            // 
            this.lblCommission.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblCommission.AutoSize = true;
            this.lblCommission.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCommission.Location = new System.Drawing.Point(258, 31);
            this.lblCommission.Name = "lblCommission";
            this.lblCommission.Size = new System.Drawing.Size(27, 29);
            this.lblCommission.TabIndex = 3;
            this.lblCommission.Text = "0";
            // 
            // lblTotal
            // 
            this.lblTotal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblTotal.Location = new System.Drawing.Point(425, 33);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(175, 24);
            this.lblTotal.TabIndex = 5;
            this.lblTotal.Text = "000";
            this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point(551, 2);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(49, 24);
            this.label4.TabIndex = 4;
            this.label4.Text = "Jami";
            // 
            // SecondScreenForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(600, 800);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.imgLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SecondScreenForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SecondScreenForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SecondScreenForm_FormClosing);
            this.Load += new System.EventHandler(this.SecondScreenForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.gridBarcode.ResumeLayout(false);
            this.gridBarcode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgScan)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
            this.pnlAmount.ResumeLayout(false);
            this.pnlAmount.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox imgLogo;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel gridBarcode;
        private System.Windows.Forms.PictureBox imgScan;
        private System.Windows.Forms.PictureBox imgInfo;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.Panel pnlAmount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblCommission;
        private System.Windows.Forms.Label lblAmount;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Label label4;
    }
}
