/*
 * Shows sync progress in a window whose contents are driven by increaseProgress. That method
 * stores the label and counts in fields, then uses Invoke to run UpdateProgressbar on the form's
 * thread, which draws either "remain of total" with a percentage or, for a fixed set of phase
 * labels, only the label and an empty bar. Disposing only hides the form until isExit is set, so
 * the same instance can be shown again. Cancel sets isExit, closes the form and calls
 * Program.MainForm.configureSync.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace Mobile_Sync
{
    public class frmProgressbar : Form
    {
        /// <summary>
        /// Matches UpdateProgressbar's signature so it can be passed to Control.Invoke.
        /// </summary>
        delegate void InvokeUpdateProgressbar();
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblnumber;
        private System.Windows.Forms.Label lbltype;
        private System.Windows.Forms.Label lblPercentage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// The type, total and remain fields are written by increaseProgress on the caller's thread
        /// and read by UpdateProgressbar on the form's thread.
        /// </summary>
        private string type = "";
        private int total = 0;
        private int remain = 0;

        /// <summary>
        /// While false, Dispose hides the form instead of releasing it.
        /// </summary>
        public bool isExit;

        public frmProgressbar()
        {
            InitializeComponent();
        }

        private void frmProgressbar_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// With isExit false, neither components nor the base form are disposed, so the instance
        /// stays usable after Close.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isExit)
            this.Hide();
            else
            {
                if (disposing && components != null) components.Dispose();
                base.Dispose(disposing);
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProgressbar));
            this.label2 = new System.Windows.Forms.Label();
            this.lblnumber = new System.Windows.Forms.Label();
            this.lbltype = new System.Windows.Forms.Label();
            this.lblPercentage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(346, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "%";
            // 
            // lblnumber
            // 
            this.lblnumber.Location = new System.Drawing.Point(246, 84);
            this.lblnumber.Name = "lblnumber";
            this.lblnumber.Size = new System.Drawing.Size(113, 20);
            this.lblnumber.TabIndex = 7;
            this.lblnumber.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbltype
            // 
            this.lbltype.Location = new System.Drawing.Point(33, 84);
            this.lbltype.Name = "lbltype";
            this.lbltype.Size = new System.Drawing.Size(159, 20);
            this.lbltype.TabIndex = 8;
            this.lbltype.Text = "Please Wait...";
            // 
            // lblPercentage
            // 
            this.lblPercentage.Location = new System.Drawing.Point(321, 32);
            this.lblPercentage.Name = "lblPercentage";
            this.lblPercentage.Size = new System.Drawing.Size(25, 17);
            this.lblPercentage.TabIndex = 10;
            this.lblPercentage.Text = "0";
            this.lblPercentage.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(33, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 20);
            this.label1.TabIndex = 11;
            this.label1.Text = "Synchronizing...";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(284, 119);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(36, 52);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(323, 20);
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 13;
            // 
            // frmProgressbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 166);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblnumber);
            this.Controls.Add(this.lbltype);
            this.Controls.Add(this.lblPercentage);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProgressbar";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sync Progress...";
            this.Load += new System.EventHandler(this.frmProgressbar_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Invoke blocks until UpdateProgressbar has run, and it throws if the form's window handle
        /// does not exist yet.
        /// </summary>
        public void increaseProgress(string type, int total1, int remain1)
        {
            this.type = type;
            this.total = total1;
            this.remain = remain1;
            this.Invoke(new InvokeUpdateProgressbar(UpdateProgressbar));
        }
        private void UpdateProgressbar()
        {
            try
            {
                double t = Math.Abs(total);
                double r = Math.Abs(remain);
                // For example, total 40 and remain 10 give 25, shown as "10 of 40" and 25%. A zero
                // total with a nonzero remain gives infinity, and the Convert.ToInt32 below
                // throws; that exception is caught and only logged.
                double diff = (Math.Abs(r / t)) * 100;

                // These phase labels carry no meaningful counts, so the else branch shows the text
                // with an empty count and a zero bar.
                if (type != "Downloading Notes..." && type != "Downloading Details..." && type != "Preparing Contact..." && type != "Preparing Calendar..." && type != "Preparing Task..." && type != "Downloading Photo..." && type != "Downloading Music..." && type != "Downloading Video..."
                    && type != "Downloading Document...")
                {
                    if (r == 0)
                    {
                        progressBar1.Value = 100;
                        lbltype.Text = type;
                        lblPercentage.Text = "100";
                        lblnumber.Text = t + " of " + t;
                    }
                    else
                    {
                        // A percentage of 100 left from the previous phase is reset before the new
                        // counts are drawn.
                        if (lblPercentage.Text == "100")
                        {
                            lblPercentage.Text = "0";
                            progressBar1.Value = 0;
                        }
                        lbltype.Text = type;
                        lblnumber.Text = r + " of " + t;
                        // The bar keeps the default Maximum of 100, so a remain larger than total
                        // throws here and the catch leaves the display partly updated.
                        progressBar1.Value = Convert.ToInt32(diff);
                        lblPercentage.Text = Convert.ToInt32(diff).ToString();

                        if (r == total)
                        {
                            progressBar1.Value = 100;
                            lblPercentage.Text = "100";
                            lblnumber.Text = t + " of " + t;
                        }
                        this.Refresh();
                    }
                }
                else
                {
                    lbltype.Text = type;
                    lblnumber.Text = "";
                    lblPercentage.Text ="0";
                    progressBar1.Value = 0;
                    this.Refresh();
                }
            }
            catch (Exception E)
            {
                Debug.WriteLine(E.Message);
            }

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The default button is No, so pressing Enter does not cancel the sync.
            if (MessageBox.Show("Are you sure you want to cancel the sync process?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                try
                {
                    // isExit must be set before Close so that Dispose actually disposes instead of
                    // only hiding.
                    isExit=true;
                    this.Close();
                    Program.MainForm.configureSync();
                }
                catch (Exception) { }
            } 
        }
    }
}
