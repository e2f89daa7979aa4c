/*
 * Asks for a backup file path and whether to do a clean restore. The path can be typed or picked
 * in an open-file dialog, and GetFileName returns it unchecked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// Asks for the backup file the boot configuration is restored from
public sealed class RestorePathDialog : Form
{
    private Label pathLabel;
    private TextBox pathBox;
    private Button browseButton;
    private CheckBox cleanRestoreBox;
    private Button okButton;
    private Button cancelButton;

    public RestorePathDialog(bool isUefiBoot)
    {
        InitializeComponent();

        // A clean restore is only offered on UEFI firmware
        cleanRestoreBox.Enabled = isUefiBoot;
    }

    public string GetFileName()
    {
        return pathBox.Text;
    }

    public bool IsCleanRestore()
    {
        // The box starts unchecked, and when the constructor disables it the user cannot change
        // it, so this returns false when isUefiBoot is false.
        return cleanRestoreBox.Checked;
    }

    private void InitializeComponent()
    {
        this.pathLabel = new Label();
        this.pathBox = new TextBox();
        this.browseButton = new Button();
        this.cleanRestoreBox = new CheckBox();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.SuspendLayout();
        //
        // pathLabel
        //
        this.pathLabel.AutoSize = true;
        this.pathLabel.Location = new Point(12, 12);
        this.pathLabel.Name = "pathLabel";
        this.pathLabel.Text = "Restore the boot configuration from:";
        //
        // pathBox
        //
        this.pathBox.Location = new Point(12, 36);
        this.pathBox.Name = "pathBox";
        this.pathBox.Size = new Size(360, 23);
        this.pathBox.TabIndex = 0;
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
        // cleanRestoreBox
        //
        this.cleanRestoreBox.AutoSize = true;
        this.cleanRestoreBox.Location = new Point(12, 68);
        this.cleanRestoreBox.Name = "cleanRestoreBox";
        this.cleanRestoreBox.TabIndex = 2;
        this.cleanRestoreBox.Text = "Clean restore";
        //
        // okButton
        //
        this.okButton.DialogResult = DialogResult.OK;
        this.okButton.Location = new Point(254, 100);
        this.okButton.Name = "okButton";
        this.okButton.Size = new Size(75, 25);
        this.okButton.TabIndex = 3;
        this.okButton.Text = "OK";
        //
        // cancelButton
        //
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new Point(335, 100);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new Size(75, 25);
        this.cancelButton.TabIndex = 4;
        this.cancelButton.Text = "Cancel";
        //
        // RestorePathDialog
        //
        this.AcceptButton = this.okButton;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new Size(422, 137);
        this.Controls.Add(this.pathLabel);
        this.Controls.Add(this.pathBox);
        this.Controls.Add(this.browseButton);
        this.Controls.Add(this.cleanRestoreBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "RestorePathDialog";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Restore the boot configuration";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    // Fill the path from an open dialog
    private void browseButton_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The typed path is replaced only when the open dialog ends with OK.
                pathBox.Text = dialog.FileName;
            }
        }
    }
}
