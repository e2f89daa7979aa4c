/*
 * Collects the options for repairing a drive's boot code: NT60 or NT52, a drive, and the Force and
 * Fix MBR flags, each read straight from its control. The drive box lists each drive letter
 * without its trailing backslash. It stays editable and starts with nothing selected, so Drive can
 * be empty or typed text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RepairLib
{
    // Options for repairing the boot code of a drive
    public class RepairBootDialog : Form
    {
        private RadioButton nt60Button;
        private RadioButton nt52Button;
        private Label driveLabel;
        private ComboBox driveBox;
        private CheckBox forceBox;
        private CheckBox fixMbrBox;
        private Button okButton;
        private Button cancelButton;

        public RepairBootDialog()
        {
            InitializeComponent();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                driveBox.Items.Add(drive.Name.TrimEnd(Path.DirectorySeparatorChar));
            }
        }

        // True for the NT60 boot code, false for NT52
        public bool NT60
        {
            // Both radio buttons sit directly on the form, so checking one clears the other. NT60
            // starts checked, so the value is true until NT52 is picked.
            get { return nt60Button.Checked; }
        }

        public string Drive
        {
            get { return driveBox.Text; }
        }

        public bool Force
        {
            get { return forceBox.Checked; }
        }

        public bool FixMbr
        {
            get { return fixMbrBox.Checked; }
        }

        private void InitializeComponent()
        {
            this.nt60Button = new RadioButton();
            this.nt52Button = new RadioButton();
            this.driveLabel = new Label();
            this.driveBox = new ComboBox();
            this.forceBox = new CheckBox();
            this.fixMbrBox = new CheckBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            //
            // nt60Button
            //
            this.nt60Button.AutoSize = true;
            this.nt60Button.Checked = true;
            this.nt60Button.Location = new Point(12, 12);
            this.nt60Button.Name = "nt60Button";
            this.nt60Button.TabIndex = 0;
            this.nt60Button.Text = "NT60";
            //
            // nt52Button
            //
            this.nt52Button.AutoSize = true;
            this.nt52Button.Location = new Point(120, 12);
            this.nt52Button.Name = "nt52Button";
            this.nt52Button.TabIndex = 1;
            this.nt52Button.Text = "NT52";
            //
            // driveLabel
            //
            this.driveLabel.AutoSize = true;
            this.driveLabel.Location = new Point(12, 46);
            this.driveLabel.Name = "driveLabel";
            this.driveLabel.Text = "Drive:";
            //
            // driveBox
            //
            this.driveBox.Location = new Point(120, 43);
            this.driveBox.Name = "driveBox";
            this.driveBox.Size = new Size(100, 23);
            this.driveBox.TabIndex = 2;
            //
            // forceBox
            //
            this.forceBox.AutoSize = true;
            this.forceBox.Location = new Point(12, 78);
            this.forceBox.Name = "forceBox";
            this.forceBox.TabIndex = 3;
            this.forceBox.Text = "Force";
            //
            // fixMbrBox
            //
            this.fixMbrBox.AutoSize = true;
            this.fixMbrBox.Location = new Point(120, 78);
            this.fixMbrBox.Name = "fixMbrBox";
            this.fixMbrBox.TabIndex = 4;
            this.fixMbrBox.Text = "Fix MBR";
            //
            // okButton
            //
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(64, 112);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 25);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(145, 112);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 25);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            //
            // RepairBootDialog
            //
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(232, 149);
            this.Controls.Add(this.nt60Button);
            this.Controls.Add(this.nt52Button);
            this.Controls.Add(this.driveLabel);
            this.Controls.Add(this.driveBox);
            this.Controls.Add(this.forceBox);
            this.Controls.Add(this.fixMbrBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepairBootDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Repair the boot code";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
