/*
 * Main window that logs in and registers this PC, runs a sync on a background thread while a
 * progress window shows, and afterwards records that run and lists past runs. Progress and results
 * pass through static state: objProgress, and clsGlobal's network flag, account message and chosen
 * date. A sync ends in one of two ways: endSync, marshalled back to the UI thread, closes the
 * progress window and records the run. configureSync aborts the thread and hides the window
 * instead, and it records nothing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Mobile_Sync
{
    public class frmMain : Form
    {
        #region Fields
        /// <summary>
        /// Static and replaced on each sync; endSync closes it, configureSync only hides it.
        /// </summary>
        public static frmProgressbar objProgress;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblHistory;
        private System.Windows.Forms.ListBox lstSyncDates;
        private System.Windows.Forms.Button btnSummary;
        /// <summary>
        /// Kept so configureSync can abort a sync that is still running.
        /// </summary>
        private Thread syncThread;
        #endregion

        public frmMain()
        {
            InitializeComponent();
            txtUsername.Text = clsSetting.username;
            loadSyncDates();
        }

        #region Login
        private void btnLogin_Click(object sender, EventArgs e)
        {
            clsHTTP objHttp = new clsHTTP();
            // The && means the PC is registered only after a successful login.
            if (objHttp.Login(txtUsername.Text, txtPassword.Text) && objHttp.registerPhone("register_mobile.php"))
            {
                lblStatus.Text = "Logged in as " + clsSetting.username + ".";
            }
            else
            {
                // Shows the server's own login message when there is one, else a generic one.
                lblStatus.Text = objHttp.loginStatus != "" ? objHttp.loginStatus : "The login failed.";
            }
        }
        #endregion

        #region Sync
        private void btnSync_Click(object sender, EventArgs e)
        {
            btnSync.Enabled = false;
            lblStatus.Text = "Synchronizing...";
            // Reset before each run so endSync reads only this run's results; the flag is kept as
            // the text "True" or "False".
            clsGlobal.netStatus = bool.TrueString;
            clsGlobal.accountDetail = "";
            objProgress = new frmProgressbar();
            objProgress.Show();
            syncThread = new Thread(startSync);
            // A background thread does not keep the process alive once the window closes.
            syncThread.IsBackground = true;
            syncThread.Start();
        }

        private void startSync()
        {
            int[] counts = new int[4];
            try
            {
                // The array is built in one expression, so if any one count throws, all four stay
                // zero.
                counts = new int[] { new clsContact().getContactCount(), new clsCalendar().getCalendarCount(), new clsTask().getTaskCount(), new clsNotes().getNotesCount() };
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            bool status = new clsSync().startSync();
            // endSync touches controls, so it must run on the UI thread, not this worker.
            this.BeginInvoke(new MethodInvoker(delegate { endSync(status, counts); }));
        }

        private void endSync(bool status, int[] counts)
        {
            // Every finished run is recorded, failed or not, with the counts taken before it
            // started.
            new clsXML().appendXml(DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"), counts[0], counts[1], counts[2], counts[3]);
            clsGlobal.clear();
            // A lost connection outranks an account message, which outranks the plain result.
            if (clsGlobal.netStatus == bool.FalseString)
                lblStatus.Text = "No internet connection: the sync stopped.";
            else if (!string.IsNullOrEmpty(clsGlobal.accountDetail))
                lblStatus.Text = clsGlobal.accountDetail + ": the sync stopped.";
            else
                lblStatus.Text = status ? "The sync is complete." : "The sync failed.";
            objProgress.Close();
            btnSync.Enabled = true;
            loadSyncDates();
        }

        public void configureSync()
        {
            if (syncThread != null && syncThread.IsAlive)
            {
                syncThread.Abort();
            }
            objProgress.Hide();
            clsGlobal.clear();
            lblStatus.Text = "The sync was cancelled.";
            btnSync.Enabled = true;
        }
        #endregion

        #region Summary
        private void loadSyncDates()
        {
            lstSyncDates.Items.Clear();
            foreach (string date in new clsXML().XMLDateReader())
            {
                lstSyncDates.Items.Add(date);
            }
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {
            // Nothing selected means no summary.
            if (lstSyncDates.SelectedItem == null) return;
            // The summary window reads the chosen date from clsGlobal, not from an argument.
            clsGlobal.selectedDatetime = lstSyncDates.SelectedItem.ToString();
            new frmSyncSummary().ShowDialog(this);
        }
        #endregion

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this window ends the whole program.
            Program.endApp();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnSync = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblHistory = new System.Windows.Forms.Label();
            this.lstSyncDates = new System.Windows.Forms.ListBox();
            this.btnSummary = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(12, 15);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(75, 20);
            this.lblUsername.TabIndex = 0;
            this.lblUsername.Text = "User name:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(90, 12);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(182, 20);
            this.txtUsername.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(12, 41);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(75, 20);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(90, 38);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(182, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(284, 36);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 23);
            this.btnLogin.TabIndex = 4;
            this.btnLogin.Text = "Login";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // btnSync
            // 
            this.btnSync.Location = new System.Drawing.Point(284, 70);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(75, 23);
            this.btnSync.TabIndex = 5;
            this.btnSync.Text = "Sync";
            this.btnSync.UseVisualStyleBackColor = true;
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 100);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(347, 20);
            this.lblStatus.TabIndex = 6;
            // 
            // lblHistory
            // 
            this.lblHistory.Location = new System.Drawing.Point(12, 125);
            this.lblHistory.Name = "lblHistory";
            this.lblHistory.Size = new System.Drawing.Size(150, 17);
            this.lblHistory.TabIndex = 7;
            this.lblHistory.Text = "Recorded syncs:";
            // 
            // lstSyncDates
            // 
            this.lstSyncDates.Location = new System.Drawing.Point(15, 145);
            this.lstSyncDates.Name = "lstSyncDates";
            this.lstSyncDates.Size = new System.Drawing.Size(257, 121);
            this.lstSyncDates.TabIndex = 8;
            // 
            // btnSummary
            // 
            this.btnSummary.Location = new System.Drawing.Point(284, 145);
            this.btnSummary.Name = "btnSummary";
            this.btnSummary.Size = new System.Drawing.Size(75, 23);
            this.btnSummary.TabIndex = 9;
            this.btnSummary.Text = "Summary";
            this.btnSummary.UseVisualStyleBackColor = true;
            this.btnSummary.Click += new System.EventHandler(this.btnSummary_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 284);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblHistory);
            this.Controls.Add(this.lstSyncDates);
            this.Controls.Add(this.btnSummary);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mobile Sync";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
