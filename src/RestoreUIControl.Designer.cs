namespace Restore.UIControls
{
    public partial class RestoreUIControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer tmrRestore;
        private System.Windows.Forms.ComboBox cmbDate;
        private System.Windows.Forms.Button btnList;
        private System.Windows.Forms.Button btnRestore;
        private System.Windows.Forms.TabControl tabRestore;
        private System.Windows.Forms.TabPage tabRestoreProgress;
        private System.Windows.Forms.ListBox lstProgress;
        private System.Windows.Forms.ListBox lstStatus;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrRestore = new System.Windows.Forms.Timer(this.components);
            this.cmbDate = new System.Windows.Forms.ComboBox();
            this.btnList = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.tabRestore = new System.Windows.Forms.TabControl();
            this.tabRestoreProgress = new System.Windows.Forms.TabPage();
            this.lstProgress = new System.Windows.Forms.ListBox();
            this.lstStatus = new System.Windows.Forms.ListBox();
            this.tabRestore.SuspendLayout();
            this.tabRestoreProgress.SuspendLayout();
            this.SuspendLayout();
            // tmrRestore
            this.tmrRestore.Interval = 100;
            this.tmrRestore.Tick += new System.EventHandler(this.tmrRestore_Tick);
            // cmbDate
            this.cmbDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDate.Location = new System.Drawing.Point(8, 8);
            this.cmbDate.Name = "cmbDate";
            this.cmbDate.Size = new System.Drawing.Size(160, 21);
            // btnList
            this.btnList.Location = new System.Drawing.Point(176, 7);
            this.btnList.Name = "btnList";
            this.btnList.Size = new System.Drawing.Size(75, 23);
            this.btnList.Text = "List";
            // btnRestore
            this.btnRestore.Location = new System.Drawing.Point(257, 7);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(75, 23);
            this.btnRestore.Text = "Restore";
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // tabRestore
            this.tabRestore.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tabRestore.Controls.Add(this.tabRestoreProgress);
            this.tabRestore.Location = new System.Drawing.Point(8, 40);
            this.tabRestore.Name = "tabRestore";
            this.tabRestore.Size = new System.Drawing.Size(504, 312);
            // tabRestoreProgress
            this.tabRestoreProgress.Controls.Add(this.lstStatus);
            this.tabRestoreProgress.Controls.Add(this.lstProgress);
            this.tabRestoreProgress.Name = "tabRestoreProgress";
            this.tabRestoreProgress.Text = "Restore Progress";
            // lstProgress
            this.lstProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstProgress.Name = "lstProgress";
            this.lstProgress.Size = new System.Drawing.Size(496, 150);
            // lstStatus
            this.lstStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstStatus.Name = "lstStatus";
            // RestoreUIControl
            this.Controls.Add(this.tabRestore);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.btnList);
            this.Controls.Add(this.cmbDate);
            this.Name = "RestoreUIControl";
            this.Size = new System.Drawing.Size(520, 360);
            this.tabRestoreProgress.ResumeLayout(false);
            this.tabRestore.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
