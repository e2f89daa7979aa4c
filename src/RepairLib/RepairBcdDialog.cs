/*
 * Collects the options for rebuilding the boot configuration and exposes each one as a read-only
 * string taken straight from a control's text. The constructor fills languageBox with every
 * specific culture name, which the box sorts. It fills bcdDriveBox with one leading item followed
 * by each drive letter, then preselects the first item of the drive and firmware boxes. OK and
 * Cancel close the dialog through their DialogResult values, and the properties still read the
 * controls afterwards.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace RepairLib
{
    // Options for rebuilding the boot configuration from a Windows folder
    public class RepairBcdDialog : Form
    {
        private Label osFolderLabel;
        private TextBox osFolderBox;
        private Button browseButton;
        private Label languageLabel;
        private ComboBox languageBox;
        private Label bcdDriveLabel;
        private ComboBox bcdDriveBox;
        private Label firmwareLabel;
        private ComboBox firmwareBox;
        private Button okButton;
        private Button cancelButton;

        public RepairBcdDialog()
        {
            InitializeComponent();

            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                languageBox.Items.Add(culture.Name);
            }

            // The first item means no drive
            bcdDriveBox.Items.Add(StringResources.DecodeString(9082132));
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // "C:\" becomes "C:".
                bcdDriveBox.Items.Add(drive.Name.TrimEnd(Path.DirectorySeparatorChar));
            }

            // Index 0 is the item added before the drives, so BcdDrive returns that text until a
            // drive is picked.
            bcdDriveBox.SelectedIndex = 0;
            // Index 0 of firmwareBox is the empty string, so Firmware stays empty unless BIOS,
            // UEFI or ALL is picked.
            firmwareBox.SelectedIndex = 0;
        }

        // The Windows folder to rebuild from
        public string OSFolder
        {
            // The text is not checked; it can be empty or name a folder that does not exist.
            get { return osFolderBox.Text; }
        }

        // Culture name of the boot menu, or empty
        public string Language
        {
            // languageBox keeps the default editable style, so the text can be typed and need not
            // be a listed culture name.
            get { return languageBox.Text; }
        }

        // Drive that gets the boot files
        public string BcdDrive
        {
            get { return bcdDriveBox.Text; }
        }

        // Empty, BIOS, UEFI or ALL
        public string Firmware
        {
            get { return firmwareBox.Text; }
        }

        private void InitializeComponent()
        {
            this.osFolderLabel = new Label();
            this.osFolderBox = new TextBox();
            this.browseButton = new Button();
            this.languageLabel = new Label();
            this.languageBox = new ComboBox();
            this.bcdDriveLabel = new Label();
            this.bcdDriveBox = new ComboBox();
            this.firmwareLabel = new Label();
            this.firmwareBox = new ComboBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            //
            // osFolderLabel
            //
            this.osFolderLabel.AutoSize = true;
            this.osFolderLabel.Location = new Point(12, 12);
            this.osFolderLabel.Name = "osFolderLabel";
            this.osFolderLabel.Text = "Windows folder:";
            //
            // osFolderBox
            //
            this.osFolderBox.Location = new Point(12, 36);
            this.osFolderBox.Name = "osFolderBox";
            this.osFolderBox.Size = new Size(360, 23);
            this.osFolderBox.TabIndex = 0;
            //
            // browseButton
            //
            this.browseButton.Location = new Point(378, 35);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new Size(32, 25);
            this.browseButton.TabIndex = 1;
            this.browseButton.Text = "...";
            this.browseButton.Click += new EventHandler(this.browseButton_Click);
            //
            // languageLabel
            //
            this.languageLabel.AutoSize = true;
            this.languageLabel.Location = new Point(12, 72);
            this.languageLabel.Name = "languageLabel";
            this.languageLabel.Text = "Language:";
            //
            // languageBox
            //
            this.languageBox.Location = new Point(150, 69);
            this.languageBox.Name = "languageBox";
            this.languageBox.Size = new Size(120, 23);
            this.languageBox.Sorted = true;
            this.languageBox.TabIndex = 2;
            //
            // bcdDriveLabel
            //
            this.bcdDriveLabel.AutoSize = true;
            this.bcdDriveLabel.Location = new Point(12, 104);
            this.bcdDriveLabel.Name = "bcdDriveLabel";
            this.bcdDriveLabel.Text = "Boot files drive:";
            //
            // bcdDriveBox
            //
            this.bcdDriveBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.bcdDriveBox.Location = new Point(150, 101);
            this.bcdDriveBox.Name = "bcdDriveBox";
            this.bcdDriveBox.Size = new Size(120, 23);
            this.bcdDriveBox.TabIndex = 3;
            //
            // firmwareLabel
            //
            this.firmwareLabel.AutoSize = true;
            this.firmwareLabel.Location = new Point(12, 136);
            this.firmwareLabel.Name = "firmwareLabel";
            this.firmwareLabel.Text = "Firmware:";
            //
            // firmwareBox
            //
            this.firmwareBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.firmwareBox.Items.AddRange(new object[] { string.Empty, "BIOS", "UEFI", "ALL" });
            this.firmwareBox.Location = new Point(150, 133);
            this.firmwareBox.Name = "firmwareBox";
            this.firmwareBox.Size = new Size(120, 23);
            this.firmwareBox.TabIndex = 4;
            //
            // okButton
            //
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(254, 172);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 25);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(335, 172);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 25);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            //
            // RepairBcdDialog
            //
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(422, 209);
            this.Controls.Add(this.osFolderLabel);
            this.Controls.Add(this.osFolderBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.languageLabel);
            this.Controls.Add(this.languageBox);
            this.Controls.Add(this.bcdDriveLabel);
            this.Controls.Add(this.bcdDriveBox);
            this.Controls.Add(this.firmwareLabel);
            this.Controls.Add(this.firmwareBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepairBcdDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Rebuild the boot configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Fill the Windows folder from a folder dialog
        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Typed text is replaced only when the folder dialog ends with OK.
                    osFolderBox.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
