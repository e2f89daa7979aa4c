/*
 * Asks for the path a backup is written to, typed or picked in a save-file dialog, and GetFileName
 * returns the text as it stands.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// Asks for the file the boot configuration is backed up to
public sealed class SaveFileForm : Form
{
    private Label pathLabel;
    private TextBox pathBox;
    private Button browseButton;
    private Button okButton;
    private Button cancelButton;

    public SaveFileForm()
    {
        InitializeComponent();
    }

    // The path as typed
    public string GetFileName()
    {
        return pathBox.Text;
    }

    private void InitializeComponent()
    {
        this.pathLabel = new Label();
        this.pathBox = new TextBox();
        this.browseButton = new Button();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.SuspendLayout();
        //
        // pathLabel
        //
        this.pathLabel.AutoSize = true;
        this.pathLabel.Location = new Point(12, 12);
        this.pathLabel.Name = "pathLabel";
        this.pathLabel.Text = "Back up the boot configuration to:";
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
        // okButton
        //
        this.okButton.DialogResult = DialogResult.OK;
        this.okButton.Location = new Point(254, 72);
        this.okButton.Name = "okButton";
        this.okButton.Size = new Size(75, 25);
        this.okButton.TabIndex = 2;
        this.okButton.Text = "OK";
        //
        // cancelButton
        //
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new Point(335, 72);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new Size(75, 25);
        this.cancelButton.TabIndex = 3;
        this.cancelButton.Text = "Cancel";
        //
        // SaveFileForm
        //
        this.AcceptButton = this.okButton;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new Size(422, 109);
        this.Controls.Add(this.pathLabel);
        this.Controls.Add(this.pathBox);
        this.Controls.Add(this.browseButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "SaveFileForm";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Back up the boot configuration";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    // Fill the path from a save dialog
    private void browseButton_Click(object sender, EventArgs e)
    {
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The typed path is replaced only on OK; SaveFileDialog only returns the chosen
                // name and does not create the file.
                pathBox.Text = dialog.FileName;
            }
        }
    }
}
