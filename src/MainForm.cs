/*
 * Main window of a boot repair tool: a grid of ten buttons whose click handlers either open a
 * dialog to collect options or launch an external program with built arguments, wait for it to
 * exit, and report the exit code in message boxes. The constructor starts a background version
 * check, detects the firmware type, looks up the boot device and its drive letter, and on UEFI
 * obtains a mapped path to the boot partition when that volume has no letter. The static fields
 * set there are shared state read later by the handlers and by FormClosing, which removes a
 * mapping this program made. The quick fix handler chains a backup, a rebuild, a boot code repair
 * and an optional active partition step, collects each status, and reports them together. All
 * visible text, program names and argument fragments come from StringResources.DecodeString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using RepairLib;
using BootSectorViewer;

/// <summary>
/// Sealed form whose static fields are assigned in the constructor and then read by instance
/// handlers and by the closing handler, so a new MainForm must be constructed before any handler
/// relies on them.
/// </summary>
public sealed class MainForm : Form
{
    /// <summary>
    /// Container for designer components; Dispose releases it only when it is non-null.
    /// </summary>
    private IContainer components = null;
    /// <summary>
    /// Holds all ten buttons in a column-by-row grid and is docked to fill the form, so the form
    /// size follows the table.
    /// </summary>
    private TableLayoutPanel buttonTable;
    private Button repairBcdButton;
    private Button systemToolButton;
    private Button repairBootButton;
    private Button backupBcdButton;
    private Button restoreBcdButton;
    private Button quickFixButton;
    private Button commandPromptButton;
    private Button bootSectorButton;
    private Button webSiteButton;
    private Button ntBootEntryButton;

    /// <summary>
    /// SetLastError=true makes the runtime save the thread's last Win32 error right after this
    /// call, which is what lets IsUEFIWindows read it through Marshal.GetLastWin32Error. The
    /// function returns the number of bytes stored, or zero on failure.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError=true)]
    private static extern
        int
            GetFirmwareEnvironmentVariable( String name,
                                            String dummyGUID,
                                            IntPtr pBuffer,
                                            int sBuffer
                                          );

    /// <summary>
    /// InitializeComponent must run first because the end of the constructor selects
    /// backupBcdButton. Firmware detection then has to come before the boot path logic, because
    /// only the UEFI branch maps or names the boot partition.
    /// </summary>
    public MainForm()
    {
        //
        // The InitializeComponent() call is required for Windows Forms designer support.
        //
        InitializeComponent();

        // Check for new version
        VersionCheck CheckVersion = new VersionCheck(
                                        StringResources.DecodeString(9081441),
                                        Application.ProductVersion,
                                        Application.StartupPath);
        // The version check runs on its own thread so the form opens without waiting for the
        // network. It is a background thread, so a stalled request does not keep the process
        // alive after the window closes.
        Thread oCheckVersionThread = new Thread(new ThreadStart(CheckVersion.CheckForNewVersion));
        oCheckVersionThread.IsBackground = true;
        oCheckVersionThread.Start();
        // Set once here, before any handler can run; restoreBcd_Click, quickFix_Click and
        // ntBootEntry_Click all branch on it.
        IsUefiBoot = IsUEFIWindows();

        // Kept in a static field because BootFileExists later builds a device path from it without
        // querying again.
        BootDevice = RepairLib.Util.GetBootDevice();
        // An empty result means the boot volume has no drive letter; that decides both the mapping
        // below and whether FormClosing unmaps on exit.
        BootDriveLetter = RepairLib.Util.GetDriveLetterForVolume(new StringBuilder(BootDevice));

        if (IsUefiBoot)
        {
            // No letter: MapBootDriveUEFI supplies a path. The pair "empty BootDriveLetter,
            // non-empty MappedBootPath" is what later tells FormClosing that this program created
            // the mapping.
            if (BootDriveLetter == string.Empty)
            {
                MappedBootPath = RepairLib.Util.MapBootDriveUEFI();
            }
            else
            {
                // With a letter, the path is that letter plus a fixed suffix; GetBootVolumeText
                // appends the same suffix to the letter it finds.
                MappedBootPath = BootDriveLetter + StringResources.DecodeString(9081104);
            }

            // Only a non-empty path produces the message, so on BIOS systems, or when mapping
            // returns nothing, no box appears.
            if (MappedBootPath != string.Empty)
            {
                MessageBox.Show(StringResources.DecodeString(9081096) + MappedBootPath
                                , StringResources.DecodeString(9081062));
            }
        }

        // Make sure first button has focus when the form is displayed
        Focus();
        // backupBcdButton sits in cell (0,0) with TabIndex 0, so selecting it also starts keyboard
        // navigation at the top of the first column.
        backupBcdButton.Select();
    }

    // Path of the boot partition as it is reachable from Windows
    static public string MappedBootPath = string.Empty;

    // Store boot volume
    static public string BootDevice = string.Empty;

    // Store the drive letter of the boot volume
    static public string BootDriveLetter = string.Empty;

    // Firmware type, set once in the beginning
    static public bool IsUefiBoot = false;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Managed components are released only when Dispose is called explicitly (disposing true);
        // on the finalizer path they are left alone.
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        // The base call always runs so the window handle and child controls are released even when
        // components is null.
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout between SuspendLayout and ResumeLayout so the table is laid out once.
    /// Buttons are placed by (column, row); TabIndex runs down column 0 (rows 0 to 4 get 0 to 4),
    /// then down column 1 (5 to 9). Each row is 32 pixels plus a 1-pixel margin on each side, so
    /// rows start at y 1, 35, 69, 103 and 137, and the last one ends at 137 + 32 = 169, the client
    /// height. Widths work the same way: 1 + 206 + 1 + 1 + 207 + 1 = 417.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.buttonTable = new TableLayoutPanel();
        this.webSiteButton = new Button();
        this.repairBcdButton = new Button();
        this.backupBcdButton = new Button();
        this.restoreBcdButton = new Button();
        this.repairBootButton = new Button();
        this.systemToolButton = new Button();
        this.quickFixButton = new Button();
        this.commandPromptButton = new Button();
        this.bootSectorButton = new Button();
        this.ntBootEntryButton = new Button();
        this.buttonTable.SuspendLayout();
        this.SuspendLayout();
        //
        // buttonTable
        //
        this.buttonTable.AutoSize = true;
        this.buttonTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.buttonTable.BackColor = Color.Silver;
        this.buttonTable.ColumnCount = 2;
        this.buttonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
        this.buttonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
        this.buttonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
        this.buttonTable.Controls.Add(this.webSiteButton, 1, 4);
        this.buttonTable.Controls.Add(this.repairBcdButton, 0, 1);
        this.buttonTable.Controls.Add(this.backupBcdButton, 0, 0);
        this.buttonTable.Controls.Add(this.restoreBcdButton, 0, 2);
        this.buttonTable.Controls.Add(this.repairBootButton, 1, 0);
        this.buttonTable.Controls.Add(this.systemToolButton, 1, 2);
        this.buttonTable.Controls.Add(this.quickFixButton, 0, 4);
        this.buttonTable.Controls.Add(this.commandPromptButton, 0, 3);
        this.buttonTable.Controls.Add(this.bootSectorButton, 1, 1);
        this.buttonTable.Controls.Add(this.ntBootEntryButton, 1, 3);
        this.buttonTable.Dock = DockStyle.Fill;
        this.buttonTable.Location = new Point(0, 0);
        this.buttonTable.Margin = new Padding(1);
        this.buttonTable.Name = StringResources.DecodeString(9081039);
        this.buttonTable.RowCount = 5;
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.RowStyles.Add(new RowStyle());
        this.buttonTable.Size = new Size(417, 169);
        this.buttonTable.TabIndex = 3;
        //
        // webSiteButton
        //
        this.webSiteButton.BackColor = SystemColors.ButtonFace;
        this.webSiteButton.Dock = DockStyle.Fill;
        this.webSiteButton.FlatAppearance.BorderSize = 0;
        this.webSiteButton.FlatStyle = FlatStyle.Flat;
        this.webSiteButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.webSiteButton.ForeColor = SystemColors.ControlText;
        this.webSiteButton.Location = new Point(209, 137);
        this.webSiteButton.Margin = new Padding(1);
        this.webSiteButton.Name = StringResources.DecodeString(9080989);
        this.webSiteButton.Size = new Size(207, 32);
        this.webSiteButton.TabIndex = 9;
        this.webSiteButton.Text = StringResources.DecodeString(9080972);
        this.webSiteButton.TextAlign = ContentAlignment.MiddleLeft;
        this.webSiteButton.UseVisualStyleBackColor = false;
        this.webSiteButton.Click += new EventHandler(this.webSite_Click);
        //
        // repairBcdButton
        //
        this.repairBcdButton.BackColor = SystemColors.ButtonFace;
        this.repairBcdButton.Dock = DockStyle.Fill;
        this.repairBcdButton.FlatAppearance.BorderSize = 0;
        this.repairBcdButton.FlatStyle = FlatStyle.Flat;
        this.repairBcdButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.repairBcdButton.Location = new Point(1, 35);
        this.repairBcdButton.Margin = new Padding(1);
        this.repairBcdButton.Name = StringResources.DecodeString(9080940);
        this.repairBcdButton.Size = new Size(206, 32);
        this.repairBcdButton.TabIndex = 1;
        this.repairBcdButton.Text = StringResources.DecodeString(9080918);
        this.repairBcdButton.TextAlign = ContentAlignment.MiddleLeft;
        this.repairBcdButton.UseVisualStyleBackColor = false;
        this.repairBcdButton.Click += new EventHandler(this.repairBcd_Click);
        //
        // backupBcdButton
        //
        this.backupBcdButton.BackColor = SystemColors.ButtonFace;
        this.backupBcdButton.Dock = DockStyle.Fill;
        this.backupBcdButton.FlatAppearance.BorderSize = 0;
        this.backupBcdButton.FlatStyle = FlatStyle.Flat;
        this.backupBcdButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.backupBcdButton.ForeColor = Color.FromArgb(0, 192, 0);
        this.backupBcdButton.Location = new Point(1, 1);
        this.backupBcdButton.Margin = new Padding(1);
        this.backupBcdButton.Name = StringResources.DecodeString(9080900);
        this.backupBcdButton.Size = new Size(206, 32);
        this.backupBcdButton.TabIndex = 0;
        this.backupBcdButton.Text = StringResources.DecodeString(9080878);
        this.backupBcdButton.TextAlign = ContentAlignment.MiddleLeft;
        this.backupBcdButton.UseVisualStyleBackColor = false;
        this.backupBcdButton.Click += new EventHandler(this.backupBcd_Click);
        //
        // restoreBcdButton
        //
        this.restoreBcdButton.BackColor = SystemColors.ButtonFace;
        this.restoreBcdButton.Dock = DockStyle.Fill;
        this.restoreBcdButton.FlatAppearance.BorderSize = 0;
        this.restoreBcdButton.FlatStyle = FlatStyle.Flat;
        this.restoreBcdButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.restoreBcdButton.Location = new Point(1, 69);
        this.restoreBcdButton.Margin = new Padding(1);
        this.restoreBcdButton.Name = StringResources.DecodeString(9080850);
        this.restoreBcdButton.Size = new Size(206, 32);
        this.restoreBcdButton.TabIndex = 2;
        this.restoreBcdButton.Text = StringResources.DecodeString(9082876);
        this.restoreBcdButton.TextAlign = ContentAlignment.MiddleLeft;
        this.restoreBcdButton.UseVisualStyleBackColor = false;
        this.restoreBcdButton.Click += new EventHandler(this.restoreBcd_Click);
        //
        // repairBootButton
        //
        this.repairBootButton.BackColor = SystemColors.Control;
        this.repairBootButton.Dock = DockStyle.Fill;
        this.repairBootButton.FlatAppearance.BorderSize = 0;
        this.repairBootButton.FlatStyle = FlatStyle.Flat;
        this.repairBootButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.repairBootButton.Location = new Point(209, 1);
        this.repairBootButton.Margin = new Padding(1);
        this.repairBootButton.Name = StringResources.DecodeString(9082847);
        this.repairBootButton.Size = new Size(207, 32);
        this.repairBootButton.TabIndex = 5;
        this.repairBootButton.Text = StringResources.DecodeString(9082817);
        this.repairBootButton.TextAlign = ContentAlignment.MiddleLeft;
        this.repairBootButton.UseVisualStyleBackColor = false;
        this.repairBootButton.Click += new EventHandler(this.repairBoot_Click);
        //
        // systemToolButton
        //
        this.systemToolButton.BackColor = SystemColors.ButtonFace;
        this.systemToolButton.Dock = DockStyle.Fill;
        this.systemToolButton.FlatAppearance.BorderSize = 0;
        this.systemToolButton.FlatStyle = FlatStyle.Flat;
        this.systemToolButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.systemToolButton.Location = new Point(209, 69);
        this.systemToolButton.Margin = new Padding(1);
        this.systemToolButton.Name = StringResources.DecodeString(9082783);
        this.systemToolButton.Size = new Size(207, 32);
        this.systemToolButton.TabIndex = 7;
        this.systemToolButton.Text = StringResources.DecodeString(9082756);
        this.systemToolButton.TextAlign = ContentAlignment.MiddleLeft;
        this.systemToolButton.UseVisualStyleBackColor = false;
        this.systemToolButton.Click += new EventHandler(this.systemTool_Click);
        //
        // quickFixButton
        //
        this.quickFixButton.BackColor = SystemColors.ButtonFace;
        this.quickFixButton.Dock = DockStyle.Fill;
        this.quickFixButton.FlatAppearance.BorderSize = 0;
        this.quickFixButton.FlatStyle = FlatStyle.Flat;
        this.quickFixButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.quickFixButton.ForeColor = Color.FromArgb(0, 192, 0);
        this.quickFixButton.Location = new Point(1, 137);
        this.quickFixButton.Margin = new Padding(1);
        this.quickFixButton.Name = StringResources.DecodeString(9082733);
        this.quickFixButton.Size = new Size(206, 32);
        this.quickFixButton.TabIndex = 4;
        this.quickFixButton.Text = StringResources.DecodeString(9082705);
        this.quickFixButton.TextAlign = ContentAlignment.MiddleLeft;
        this.quickFixButton.UseVisualStyleBackColor = false;
        this.quickFixButton.Click += new EventHandler(this.quickFix_Click);
        //
        // commandPromptButton
        //
        this.commandPromptButton.BackColor = SystemColors.ButtonFace;
        this.commandPromptButton.Dock = DockStyle.Fill;
        this.commandPromptButton.FlatAppearance.BorderSize = 0;
        this.commandPromptButton.FlatStyle = FlatStyle.Flat;
        this.commandPromptButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
        this.commandPromptButton.Location = new Point(1, 103);
        this.commandPromptButton.Margin = new Padding(1);
        this.commandPromptButton.Name = StringResources.DecodeString(9082681);
        this.commandPromptButton.Size = new Size(206, 32);
        this.commandPromptButton.TabIndex = 3;
        this.commandPromptButton.Text = StringResources.DecodeString(9082662);
        this.commandPromptButton.TextAlign = ContentAlignment.MiddleLeft;
        this.commandPromptButton.UseVisualStyleBackColor = false;
        this.commandPromptButton.Click += new EventHandler(this.openCmd_Click);
        //
        // bootSectorButton
        //
        this.bootSectorButton.BackColor = SystemColors.ButtonFace;
        this.bootSectorButton.Dock = DockStyle.Fill;
        this.bootSectorButton.FlatAppearance.BorderSize = 0;
        this.bootSectorButton.FlatStyle = FlatStyle.Flat;
        this.bootSectorButton.Font = new Font(StringResources.DecodeString(9081016), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.bootSectorButton.Location = new Point(209, 35);
        this.bootSectorButton.Margin = new Padding(1);
        this.bootSectorButton.Name = StringResources.DecodeString(9082630);
        this.bootSectorButton.Size = new Size(207, 32);
        this.bootSectorButton.TabIndex = 6;
        this.bootSectorButton.Text = StringResources.DecodeString(9082614);
        this.bootSectorButton.TextAlign = ContentAlignment.MiddleLeft;
        this.bootSectorButton.UseVisualStyleBackColor = false;
        this.bootSectorButton.Click += new EventHandler(this.explorePartitions_Click);
        //
        // ntBootEntryButton
        //
        this.ntBootEntryButton.BackColor = SystemColors.ButtonFace;
        this.ntBootEntryButton.Dock = DockStyle.Fill;
        this.ntBootEntryButton.FlatAppearance.BorderSize = 0;
        this.ntBootEntryButton.FlatStyle = FlatStyle.Flat;
        this.ntBootEntryButton.Font = new Font(StringResources.DecodeString(9081016), 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.ntBootEntryButton.Location = new Point(209, 103);
        this.ntBootEntryButton.Margin = new Padding(1);
        this.ntBootEntryButton.Name = StringResources.DecodeString(9082588);
        this.ntBootEntryButton.Size = new Size(207, 32);
        this.ntBootEntryButton.TabIndex = 8;
        this.ntBootEntryButton.Text = StringResources.DecodeString(9082566);
        this.ntBootEntryButton.TextAlign = ContentAlignment.MiddleLeft;
        this.ntBootEntryButton.UseVisualStyleBackColor = false;
        this.ntBootEntryButton.Click += new EventHandler(this.ntBootEntry_Click);
        //
        // MainForm
        //
        this.AutoScaleDimensions = new SizeF(8F, 16F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.AutoSize = true;
        this.BackColor = SystemColors.ActiveBorder;
        this.ClientSize = new Size(417, 169);
        this.Controls.Add(this.buttonTable);
        this.Font = new Font(StringResources.DecodeString(9081016), 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.Icon = ((Icon)(resources.GetObject(StringResources.DecodeString(9082542))));
        this.KeyPreview = true;
        this.Margin = new Padding(4);
        this.MaximizeBox = false;
        this.Name = StringResources.DecodeString(9082525);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringResources.DecodeString(9082512);
        this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
        this.KeyDown += new KeyEventHandler(this.MainForm_KeyDown);
        this.buttonTable.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    // Release the boot drive if this program mapped it
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Unmap only what this program mapped: when the boot volume already had a letter,
        // MappedBootPath is just letter plus suffix and must be left in place.
        if (MappedBootPath != string.Empty && BootDriveLetter == string.Empty)
        {
            RepairLib.Util.UnMapBootDriveUEFI(MappedBootPath);
        }
    }

    /// <summary>
    /// Queries a firmware variable with an empty name and a zero-sized null buffer, so no data is
    /// read; only the return value and the saved error code are used.
    /// </summary>
    private bool IsUEFIWindows()
    {
        // On a legacy BIOS system any firmware variable request fails with
        // last error == 1, so any other result means UEFI Windows.
        int size = GetFirmwareEnvironmentVariable( string.Empty,
                                                   StringResources.DecodeString(9082485),
                                                   IntPtr.Zero,
                                                   0
                                                 );

        // Trace: size 0 with error 1 gives false (legacy BIOS); size 0 with any other error code
        // gives true; any non-zero size also gives true.
        return size != 0 || Marshal.GetLastWin32Error() != 1;
    }

    // Open the web site if a network is available
    private void OpenWebSite(bool bReportOffline)
    {
        // The outer try catches failures from the network check and reports them. The inner try
        // silently ignores a failed start, so bReportOffline only controls the message for the
        // offline case.
        try
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process WebProcess = new Process();
                WebProcess.EnableRaisingEvents = false;
                WebProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                WebProcess.StartInfo.FileName = StringResources.DecodeString(9082440);
                try
                {
                    // A start failure shows nothing to the user.
                    WebProcess.Start();
                }
                catch (Exception)
                {
                }
            }
            else if (bReportOffline)
            {
                MessageBox.Show(StringResources.DecodeString(9082388),
                                StringResources.DecodeString(9082370),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringResources.DecodeString(9082358) + ex.Message,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
    }

    // Open the page shown after a successful repair
    private void OpenSuccessPage()
    {
        // Called from quickFix_Click only when all three repair steps succeeded. When offline it
        // does nothing, and any start failure is ignored.
        if (NetworkInterface.GetIsNetworkAvailable())
        {
            Process WebProcess = new Process();
            WebProcess.EnableRaisingEvents = false;
            WebProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            WebProcess.StartInfo.FileName = StringResources.DecodeString(9082314);
            try
            {
                WebProcess.Start();
            }
            catch (Exception)
            {
            }
        }
    }

    // Rebuild the BCD from a user selected Windows folder
    private void repairBcd_Click(object sender, EventArgs e)
    {
        // The dialog supplies OSFolder, Language, BcdDrive and Firmware, which are read below only
        // when the dialog was not cancelled.
        RepairLib.RepairBcdDialog RepairBcdOptions = new RepairLib.RepairBcdDialog();
        DialogResult RepairBcdOptionsResult = RepairBcdOptions.ShowDialog();

        // Cancel immediately if the user pressed cancel
        if (RepairBcdOptionsResult == DialogResult.Cancel)
        {
            // Only Cancel aborts here; any other dialog result continues to the checks.
            return;
        }

        // Repaints the form where the dialog was before the blocking external run, which would
        // otherwise leave that area unpainted until it finishes.
        Update();

        string strOSFolder = RepairBcdOptions.OSFolder;
        // Each check shows one error and stops: empty folder, folder that does not exist, then
        // NT_DLL_VistaOrLater returning false. Arguments are built only when all three pass.
        if (strOSFolder == string.Empty)
        {
            MessageBox.Show(StringResources.DecodeString(9082245),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
        else if (Directory.Exists(strOSFolder) == false)
        {
            MessageBox.Show(strOSFolder + StringResources.DecodeString(9082211),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
        else if (RepairLib.Util.NT_DLL_VistaOrLater(strOSFolder) == false)
        {
            MessageBox.Show(strOSFolder + StringResources.DecodeString(9082188),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
        else
        {
            // Argument order is folder first, then the optional language pair, then the drive
            // pair, then the firmware pair. For example, with an empty Language and BcdDrive equal
            // to the compared value, the arguments are just the folder.
            string CmdArgs = strOSFolder;
            if (RepairBcdOptions.Language != string.Empty)
            {
                CmdArgs = CmdArgs + StringResources.DecodeString(9082143) + RepairBcdOptions.Language;
            }

            // Firmware sits inside this branch, so it is passed only together with a drive; when
            // BcdDrive equals the compared value both are left out.
            if (RepairBcdOptions.BcdDrive != StringResources.DecodeString(9082132))
            {
                CmdArgs = CmdArgs + StringResources.DecodeString(9082119) + RepairBcdOptions.BcdDrive;
                if (RepairBcdOptions.Firmware != string.Empty)
                {
                    CmdArgs = CmdArgs + StringResources.DecodeString(9082108) + RepairBcdOptions.Firmware;
                }
            }

            // true makes RunBcdBootExe show its own result boxes, so the returned status is not
            // used here.
            RunBcdBootExe(CmdArgs, true);
        }
    }

    // Run the external program that rebuilds the BCD
    private static bool RunBcdBootExe(string CmdOptions, bool bShowDialog)
    {
        // The program path comes from the startup folder through MakeExePath. The process runs
        // hidden and the calling thread blocks until it exits. The method returns true only for
        // exit code 0.
        Process BcdBootProcess = new Process();
        BcdBootProcess.EnableRaisingEvents = false;
        BcdBootProcess.StartInfo.FileName = RepairLib.Util.MakeExePath(Application.StartupPath, StringResources.DecodeString(9082097));
        BcdBootProcess.StartInfo.Arguments = CmdOptions;

        int ExitCode;

        try
        {
            BcdBootProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            BcdBootProcess.Start();
            // There is no timeout, so the form stays unresponsive for as long as the external
            // program runs.
            BcdBootProcess.WaitForExit();
            ExitCode = BcdBootProcess.ExitCode;
            if (ExitCode == 0)
            {
                if (bShowDialog == true)
                {
                    MessageBox.Show(StringResources.DecodeString(9082079),
                                    StringResources.DecodeString(9082046),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
                return true;
            }
            else
            {
                // The exit code is treated as a Win32 error code only to obtain system message
                // text; for example, exit code 5 shows the system text for error 5.
                Win32Exception Win32Ex = new Win32Exception(ExitCode);

                if (bShowDialog == true)
                {
                    MessageBox.Show(StringResources.DecodeString(9082028) + ExitCode.ToString() + StringResources.DecodeString(9081997) + Win32Ex.Message,
                                    StringResources.DecodeString(9082370),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                return false;
            }
        }
        catch (Exception exp)
        {
            // A failure to start is reported even when bShowDialog is false, so quickFix_Click can
            // show this box during its silent run.
            MessageBox.Show(StringResources.DecodeString(9081982) + exp.Message,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return false;
        }
    }

    // Run the RepairExternalExe
    private static bool RunRepairExternalExe(string CmdOptions, bool bErrorDialog)
    {
        // Runs a different bundled program with the same hidden, blocking pattern as RunBcdBootExe
        // and also returns true only for exit code 0.
        Process RepairProcess = new Process();
        RepairProcess.EnableRaisingEvents = false;
        RepairProcess.StartInfo.FileName = RepairLib.Util.MakeExePath(Application.StartupPath, StringResources.DecodeString(9083899));
        RepairProcess.StartInfo.Arguments = CmdOptions;
        RepairProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

        int ExitCode;

        try
        {
            RepairProcess.Start();
            RepairProcess.WaitForExit();
            ExitCode = RepairProcess.ExitCode;
            if (ExitCode == 0)
            {
                // The success text depends on markers found in CmdOptions. Only a match after the
                // first character counts, because a match at index 0 fails the "> 0" test.
                string strOverWrite = (CmdOptions.IndexOf(StringResources.DecodeString(9083880)) > 0) ?
                    StringResources.DecodeString(9083870) : string.Empty;
                string strMode = (CmdOptions.IndexOf(StringResources.DecodeString(9083862)) > 0) ?
                    StringResources.DecodeString(9083843) : StringResources.DecodeString(9083851);

                // Despite its name, bErrorDialog gates the success box as well; quickFix_Click
                // passes false and reports everything in its combined message.
                if (bErrorDialog == true)
                {
                    MessageBox.Show(StringResources.DecodeString(9083827)
                                    + strOverWrite
                                    + strMode,
                                    StringResources.DecodeString(9082046),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
                return true;
            }
            else
            {
                if (bErrorDialog == true)
                {
                    // Unlike RunBcdBootExe, only the numeric exit code is shown, without system
                    // message text.
                    MessageBox.Show(StringResources.DecodeString(9083789) + ExitCode.ToString(),
                                    StringResources.DecodeString(9082370),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                return false;
            }
        }
        catch (Exception exp)
        {
            // As in RunBcdBootExe, a start failure is shown whatever bErrorDialog says.
            MessageBox.Show(StringResources.DecodeString(9083753) + exp.Message,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return false;
        }
    }

    // Leave the program with the Escape key
    private void MainForm_KeyDown(object sender, KeyEventArgs e)
    {
        // KeyPreview, set in InitializeComponent, lets the form see Escape before the focused
        // button does. Application.Exit raises FormClosing, so the unmapping in
        // MainForm_FormClosing still runs.
        if (e.KeyCode == Keys.Escape)
        {
            Application.Exit();
        }
    }

    // Backup the BCD to a user selected file
    private void backupBcd_Click(object sender, EventArgs e)
    {
        // GetFileName is read only after OK; any other result leaves the BCD untouched.
        SaveFileForm SaveForm = new SaveFileForm();
        DialogResult SaveFormResult = SaveForm.ShowDialog();
        // Repaints before BackupBCD blocks the UI thread while the external program runs.
        Update();

        if (SaveFormResult == DialogResult.OK)
        {
            BackupBCD(SaveForm.GetFileName(), true);
        }
    }

    // Backup the BCD file before we write it
    private static bool BackupBCD(string BCDPath, bool bShowDialog)
    {
        // Exit we can't use this
        if (RepairLib.Util.isFileNameOK(BCDPath) == false)
        {
            // An unusable name returns false whether or not a message is shown; quickFix_Click
            // then only reports that no backup was made.
            if (bShowDialog == true)
            {
                MessageBox.Show(StringResources.DecodeString(9083594) + BCDPath + StringResources.DecodeString(9083576),
                                StringResources.DecodeString(9082370),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            return false;
        }

        // Created outside the try so the catch can quote its FileName and Arguments; if the
        // failure comes from directory creation, both are still at their empty defaults.
        Process BackupProcess = new Process();
        try
        {
            // Make sure that the directory exists
            string path = Path.GetDirectoryName(BCDPath);
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            BackupProcess.EnableRaisingEvents = false;
            // The same program name is also used by restoreBcd_Click and CreateBootEntry.
            BackupProcess.StartInfo.FileName = RepairLib.Util.MakeExePath(Application.StartupPath, StringResources.DecodeString(9083556));
            BackupProcess.StartInfo.Arguments = StringResources.DecodeString(9083538) + BCDPath;
            BackupProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            BackupProcess.Start();
            BackupProcess.WaitForExit();

            int ExitCode = BackupProcess.ExitCode;
            // Success returns true here; the code below runs only for a non-zero exit code.
            if (ExitCode == 0)
            {
                if (bShowDialog == true)
                {
                    MessageBox.Show(StringResources.DecodeString(9083522) + BCDPath,
                                    StringResources.DecodeString(9082046),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
                return true;
            }

            if (bShowDialog == true)
            {
                MessageBox.Show(StringResources.DecodeString(9083480) + ExitCode.ToString() + StringResources.DecodeString(9083437),
                                StringResources.DecodeString(9082370),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            return false;
        }
        catch (Exception ex)
        {
            // The error text alternates label and value: label, program path, label, arguments,
            // label, exception message.
            string[] strErrorText = new string[] {StringResources.DecodeString(9083409),
                                                  BackupProcess.StartInfo.FileName,
                                                  StringResources.DecodeString(9083367),
                                                  BackupProcess.StartInfo.Arguments,
                                                  StringResources.DecodeString(9083344),
                                                  ex.Message,
                                                 };
            // Exceptions are always shown, even when bShowDialog is false.
            MessageBox.Show(string.Concat(strErrorText),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return false;
        }
    }

    // Restore the BCD from a user selected file
    private void restoreBcd_Click(object sender, EventArgs e)
    {
        // The firmware flag is handed to the dialog, which decides how it uses it.
        RestorePathDialog RestoreDialog = new RestorePathDialog(IsUefiBoot);
        DialogResult RestoreDialogResult = RestoreDialog.ShowDialog();

        // Stricter than the repair dialogs: anything other than OK aborts.
        if (RestoreDialogResult != DialogResult.OK)
        {
            return;
        }

        Update();

        // Checked before launching so a missing file gives a clear message instead of an exit code
        // from the external program.
        if (File.Exists(RestoreDialog.GetFileName()) == false)
        {
            MessageBox.Show(StringResources.DecodeString(9083320) + RestoreDialog.GetFileName() + StringResources.DecodeString(9083307),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
        }

        Process RestoreProcess = new Process();
        RestoreProcess.EnableRaisingEvents = false;
        RestoreProcess.StartInfo.FileName = RepairLib.Util.MakeExePath(Application.StartupPath, StringResources.DecodeString(9083556));
        // The arguments are a fixed prefix, then the chosen file, then an extra option only when
        // IsCleanRestore is true.
        RestoreProcess.StartInfo.Arguments = StringResources.DecodeString(9083283)
                                             + RestoreDialog.GetFileName()
                                             + (RestoreDialog.IsCleanRestore() ? StringResources.DecodeString(9083267) : string.Empty);
        try
        {
            RestoreProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            RestoreProcess.Start();
            RestoreProcess.WaitForExit();

            int ExitCode = RestoreProcess.ExitCode;
            if (ExitCode == 0)
            {
                MessageBox.Show(StringResources.DecodeString(9083253),
                                StringResources.DecodeString(9082046),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(StringResources.DecodeString(9083220) + ExitCode.ToString() + StringResources.DecodeString(9083176),
                                StringResources.DecodeString(9082370),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }
        catch (Exception ex)
        {
            // The same label and value layout as in BackupBCD, with a different leading label.
            string[] strErrorText = new string[] {StringResources.DecodeString(9083143),
                                                  RestoreProcess.StartInfo.FileName,
                                                  StringResources.DecodeString(9083367),
                                                  RestoreProcess.StartInfo.Arguments,
                                                  StringResources.DecodeString(9083344),
                                                  ex.Message,
                                                 };
            MessageBox.Show(string.Concat(strErrorText),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
    }

    // All the stuff for doing a quickfix with everything there
    private void quickFix_Click(object sender, EventArgs e)
    {
        // Get the Windows paths where we will store the new BCD
        List<RepairLib.Util.DriveWindowsVersion> SortedDriveWindowsList = new List<RepairLib.Util.DriveWindowsVersion>();
        // GetDriveOSList fills the list passed in; the buckets below are all derived from it.
        RepairLib.Util.GetDriveOSList(SortedDriveWindowsList);

        // Sort into categories
        List<RepairLib.Util.DriveWindowsVersion> ActivePartitionDriveList = new List<RepairLib.Util.DriveWindowsVersion>();
        List<RepairLib.Util.DriveWindowsVersion> WindowsDriveList2 = new List<RepairLib.Util.DriveWindowsVersion>();
        List<RepairLib.Util.DriveWindowsVersion> WindowsDriveList1 = new List<RepairLib.Util.DriveWindowsVersion>();
        List<RepairLib.Util.DriveWindowsVersion> WindowsDriveList3 = new List<RepairLib.Util.DriveWindowsVersion>();
        List<RepairLib.Util.DriveWindowsVersion> WindowsDriveList4 = new List<RepairLib.Util.DriveWindowsVersion>();
        List<RepairLib.Util.DriveWindowsVersion> WindowsDriveList5 = new List<RepairLib.Util.DriveWindowsVersion>();

        // Each entry lands in at most one bucket, the first whose prefix test matches in this
        // order. Entries that match none are left out of the buckets but still appear in the drive
        // list shown to the user. The last prefix is the same one ntBootEntry_Click requires of
        // the loader file version.
        foreach (RepairLib.Util.DriveWindowsVersion DriveWindowsVersion in SortedDriveWindowsList)
        {
            if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083075)))
            {
                WindowsDriveList1.Add(DriveWindowsVersion);
            }
            else if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083065)))
            {
                WindowsDriveList2.Add(DriveWindowsVersion);
            }
            else if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083055)))
            {
                WindowsDriveList3.Add(DriveWindowsVersion);
            }
            else if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083045)))
            {
                WindowsDriveList4.Add(DriveWindowsVersion);
            }
            else if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083035)) ||
                     DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083025)))
            {
                WindowsDriveList5.Add(DriveWindowsVersion);
            }
            else if (DriveWindowsVersion.Version.StartsWith(StringResources.DecodeString(9083015)))
            {
                ActivePartitionDriveList.Add(DriveWindowsVersion);
            }
        }

        // Only the five Windows buckets count; entries found only in ActivePartitionDriveList are
        // not enough to proceed.
        if (WindowsDriveList1.Count <= 0 &&
            WindowsDriveList2.Count <= 0 &&
            WindowsDriveList3.Count <= 0 &&
            WindowsDriveList4.Count <= 0 &&
            WindowsDriveList5.Count <= 0)
        {
            MessageBox.Show(StringResources.DecodeString(9077501),
                            StringResources.DecodeString(9082046),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
            return;
        }

        // List the drives found
        string strWindowsDriveList = string.Empty;
        // Lists every entry from GetDriveOSList, including ones that matched no bucket.
        foreach (RepairLib.Util.DriveWindowsVersion drvVersion in SortedDriveWindowsList)
        {
            strWindowsDriveList += drvVersion.Drive +
                                    StringResources.DecodeString(9083007) +
                                    drvVersion.Description +
                                    StringResources.DecodeString(9082998) +
                                    drvVersion.Version +
                                    StringResources.DecodeString(9082985);
        }

        // Provide different message based upon the OS found
        string strDefaultTarget = (WindowsDriveList5.Count > 0) ? StringResources.DecodeString(9084920) :
                                  (WindowsDriveList4.Count > 0) ? StringResources.DecodeString(9082900) :
                                  (WindowsDriveList3.Count > 0) ? StringResources.DecodeString(9082923) :
                                  (WindowsDriveList1.Count > 0) ? StringResources.DecodeString(9082949) :
                                  (WindowsDriveList2.Count > 0) ? StringResources.DecodeString(9082976) :
                                  string.Empty;

        // The target is chosen in the order list 5, 4, 3, 1, 2. The drive choice further down uses
        // the same order, so the prompt names the same target that is actually rebuilt; both
        // chains must change together.
        if (string.IsNullOrEmpty(strDefaultTarget) == true)
        {
            MessageBox.Show(StringResources.DecodeString(9084903),
                            StringResources.DecodeString(9082046));
            return;
        }

        // Ask the user if they want to proceed
        string CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;

        // The UI culture name, for example "en-US", appears in the prompt and is also passed to
        // RunBcdBootExe after the chosen drive.
        DialogResult WindowsDriveListResult;

        // The prompt joins the culture, a firmware text chosen by IsUefiBoot, the boot volume
        // description, the target, the full drive list and the target again.
        string[] WindowsDriveListText = new string[] {StringResources.DecodeString(9084777),
                                                      CurrentCulture,
                                                      StringResources.DecodeString(9084754),
                                                      (IsUefiBoot
                                                            ? StringResources.DecodeString(9084718)
                                                            : StringResources.DecodeString(9084729)),
                                                      StringResources.DecodeString(9084707),
                                                      GetBootVolumeText(),
                                                      StringResources.DecodeString(9084670),
                                                      strDefaultTarget,
                                                      StringResources.DecodeString(9084660),
                                                      strWindowsDriveList,
                                                      StringResources.DecodeString(9084582),
                                                      strDefaultTarget,
                                                      StringResources.DecodeString(9084554),
                                                    };

        // Only Cancel stops here; OK continues to the changes.
        WindowsDriveListResult = MessageBox.Show(string.Concat(WindowsDriveListText),
                                    StringResources.DecodeString(9084385),
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Question);

        // Exit if the user says so
        if (WindowsDriveListResult == DialogResult.Cancel)
        {
            return;
        }

        // Repaints, then shows the wait cursor for the whole chain of blocking external runs
        // below.
        Update();
        this.Cursor = Cursors.WaitCursor;

        // Backup the original before we make any changes
        string MovedCurrentBCDPath = StringResources.DecodeString(9081779) + RepairLib.Util.ShortDateStr();
        // The backup name is a fixed prefix plus ShortDateStr. A failed backup does not stop the
        // repair; it only changes the wording of the final message.
        bool bBackupStatus = BackupBCD(MovedCurrentBCDPath, false);

        string WinLetterForUpgradeBCD = string.Empty;

        // Within the chosen bucket, ChooseGreatestDrive picks the highest version. Every call is
        // guarded by Count > 0, which that method needs.
        if (WindowsDriveList5.Count > 0)
        {
            WinLetterForUpgradeBCD = ChooseGreatestDrive(WindowsDriveList5);
        }
        else if (WindowsDriveList4.Count > 0)
        {
            WinLetterForUpgradeBCD = ChooseGreatestDrive(WindowsDriveList4);
        }
        else if (WindowsDriveList3.Count > 0)
        {
            WinLetterForUpgradeBCD = ChooseGreatestDrive(WindowsDriveList3);
        }
        else if (WindowsDriveList1.Count > 0)
        {
            WinLetterForUpgradeBCD = ChooseGreatestDrive(WindowsDriveList1);
        }
        else if (WindowsDriveList2.Count > 0)
        {
            WinLetterForUpgradeBCD = ChooseGreatestDrive(WindowsDriveList2);
        }
        else
        {
            MessageBox.Show(StringResources.DecodeString(9084338),
                            StringResources.DecodeString(9084251),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
        }

        // Rebuild the BCD from the chosen Windows
        bool bStatus = RunBcdBootExe(WinLetterForUpgradeBCD + StringResources.DecodeString(9084228) + CurrentCulture, false);

        // Repair the boot code
        bool bBootStatus = RunRepairExternalExe(StringResources.DecodeString(9084209), false);

        // Prepare the active partition if needed
        bool bActiveStatus = false;
        // The active partition step runs only when such entries exist; otherwise it counts as
        // successful so that it cannot fail the overall result.
        if (ActivePartitionDriveList.Count > 0)
        {
            bActiveStatus = PrepareActivePartitionBoot(ActivePartitionDriveList);
        }
        else
        {
            bActiveStatus = true;
        }

        // Restored after the three steps and before any result box.
        this.Cursor = Cursors.Default;

        // Check status
        if (bStatus == true && bBootStatus == true && bActiveStatus == true) // Make sure we have no errors...
        {
            // The backup status is not part of the success test; it only decides which backup text
            // is shown.
            OpenSuccessPage();

            MessageBox.Show(StringResources.DecodeString(9084179)
                            + (bBackupStatus ? StringResources.DecodeString(9084107) + MovedCurrentBCDPath : StringResources.DecodeString(9084141))
                            + StringResources.DecodeString(9084070),
                            StringResources.DecodeString(9082046),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }
        else
        {
            // For each of the three steps, an ok or failed text is chosen, separated by the same
            // joiner, followed by the backup outcome and its path when the backup succeeded.
            string[] strProblemFixText = new string[] {StringResources.DecodeString(9083923),
                                                       (bStatus ? StringResources.DecodeString(9077700) : StringResources.DecodeString(9077725)),
                                                       StringResources.DecodeString(9077679),
                                                       (bBootStatus ? StringResources.DecodeString(9077640) : StringResources.DecodeString(9077671)),
                                                       StringResources.DecodeString(9077679),
                                                       (bActiveStatus ? StringResources.DecodeString(9077584) : StringResources.DecodeString(9077613)),
                                                       StringResources.DecodeString(9077679),
                                                       (bBackupStatus ?
                                                        StringResources.DecodeString(9077534)
                                                        + MovedCurrentBCDPath :
                                                        StringResources.DecodeString(9077559)),
                                                     };
            MessageBox.Show(string.Concat(strProblemFixText)
                            , StringResources.DecodeString(9082370)
                            , MessageBoxButtons.OK
                            , MessageBoxIcon.Error);
        }
    }

    // Prepare the boot files on the active partition
    private bool PrepareActivePartitionBoot(List<RepairLib.Util.DriveWindowsVersion> Drives)
    {
        // Only the first space-separated token of GetActivePartition's text is used. It gets the
        // same prefix that BootFileExists puts before BootDevice.
        string strDrive = ChooseGreatestDrive(Drives);
        string strActivePartition = RepairLib.DiskNative.GetActivePartition();
        string[] PartitionParts = strActivePartition.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string strPartitionPath = string.Empty;

        // GetLength(0) of this one-dimensional array is its length; an empty or all-space result
        // gives 0 tokens, so the step reports failure.
        if (PartitionParts.GetLength(0) <= 0)
        {
            return false;
        }

        strPartitionPath = StringResources.DecodeString(9077315) + PartitionParts[0];
        // The result becomes bActiveStatus in quickFix_Click.
        return RepairLib.NTBoot.PrepareNTSystemFiles(strDrive, strPartitionPath, StringResources.DecodeString(9077294));
    }

    // Pick the greatest drive from the list
    private string ChooseGreatestDrive(List<RepairLib.Util.DriveWindowsVersion> Drives)
    {
        // Starts from the first entry, so the list must not be empty. An entry replaces it only
        // when strictly greater, so ties keep the earlier entry. Example: with "6.3.9600.16384"
        // listed before "10.0.10240.16384", a text comparison would keep 6.3 because '6' sorts
        // after '1', while the numeric comparison picks 10.0.
        string DriveLetter = Drives[0].Drive;
        string FileVersion = Drives[0].Version;
        foreach (RepairLib.Util.DriveWindowsVersion DriveVersion in Drives)
        {
            // Keep the drive with the greatest version, compared as numbers rather than text
            if (NumericVersion(DriveVersion.Version) > NumericVersion(FileVersion))
            {
                DriveLetter = DriveVersion.Drive;
                FileVersion = DriveVersion.Version;
            }
        }

        return DriveLetter;
    }

    // The leading numbers of a file version such as "6.1.7601.17514 (win7sp1_rtm.101119-1850)"
    private static Version NumericVersion(string text)
    {
        Version version;
        // Takes the text before the first space and parses it. Text that does not parse, including
        // an empty string, becomes Version 0.0, which loses to any parsed version.
        return Version.TryParse(text.Split(' ')[0], out version) ? version : new Version();
    }

    // Open the web site
    private void webSite_Click(object sender, EventArgs e)
    {
        // true so that an offline network is reported to the user rather than ignored.
        OpenWebSite(true);
    }

    // Repair the boot code with user selected options
    private void repairBoot_Click(object sender, EventArgs e)
    {
        // The dialog supplies NT60, Drive, Force and FixMbr, which are read only when it was not
        // cancelled.
        RepairLib.RepairBootDialog RepairBootOptions = new RepairLib.RepairBootDialog();
        DialogResult RepairBootOptionsResult = RepairBootOptions.ShowDialog();

        // Cancel immediately if the user pressed cancel
        if (RepairBootOptionsResult == DialogResult.Cancel)
        {
            return;
        }

        Update();

        // Execute the external program
        string RepairBootArgs = StringResources.DecodeString(9081912);
        // Arguments are built in a fixed order: a base text, one of two mode texts chosen by NT60,
        // the drive, then the optional Force and FixMbr texts.
        if (RepairBootOptions.NT60 == true)
        {
            RepairBootArgs += StringResources.DecodeString(9081904);
        }
        else
        {
            RepairBootArgs += StringResources.DecodeString(9081891);
        }

        RepairBootArgs += RepairBootOptions.Drive;
        if (RepairBootOptions.Force == true)
        {
            RepairBootArgs += StringResources.DecodeString(9081878);
        }

        if (RepairBootOptions.FixMbr == true)
        {
            RepairBootArgs += StringResources.DecodeString(9081863);
        }

        // true shows the result boxes; the status returned is not used.
        RunRepairExternalExe(RepairBootArgs, true);
    }

    // Start a tool from the system folder
    private void systemTool_Click(object sender, EventArgs e)
    {
        // Starts a program from the system folder without waiting for it; only a start failure is
        // reported.
        Process ToolProcess = new Process();
        ToolProcess.EnableRaisingEvents = false;
        string strToolPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + StringResources.DecodeString(9083682);
        ToolProcess.StartInfo.FileName = strToolPath;
        try
        {
            ToolProcess.Start();
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringResources.DecodeString(9083662) + ex.Message,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
        }
    }

    // Open a command prompt in the program folder
    private void openCmd_Click(object sender, EventArgs e)
    {
        Process Cmd = new Process();
        Cmd.EnableRaisingEvents = false;
        // FileInfo.FullName turns the startup path into a full path for the working directory.
        Cmd.StartInfo.WorkingDirectory = new FileInfo(Application.StartupPath).FullName;
        // The shell is started from the system folder with fixed arguments, maximized; the form
        // does not wait for it.
        Cmd.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + StringResources.DecodeString(9077279);
        Cmd.StartInfo.Arguments = StringResources.DecodeString(9077264);
        Cmd.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
        try
        {
            Cmd.Start();
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringResources.DecodeString(9077237) + ex.Message,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
        }
    }

    // Describe the boot volume and its drive letter
    private string GetBootVolumeText()
    {
        // Now get volume from bootmgr
        string strBootVol = RepairLib.Util.GetBootDevice();
        // Queries again instead of using the static fields from the constructor, so the text
        // reflects the current letter assignment. With a letter, the same suffix as in the
        // constructor is appended; without one, the drive part stays empty.
        string strEFIDrive = RepairLib.Util.GetDriveLetterForVolume(new StringBuilder(strBootVol));
        if (strEFIDrive.Equals(string.Empty) == false)
        {
            strEFIDrive += StringResources.DecodeString(9081104);
        }

        return strBootVol + StringResources.DecodeString(9077183) + strEFIDrive + StringResources.DecodeString(9077175);
    }

    // Show the boot sector viewer
    private void explorePartitions_Click(object sender, EventArgs e)
    {
        // Opened non-modally, so the main form stays usable and each click opens another viewer.
        BootSectorViewer.BootSectorViewerForm BootSectorWnd = new BootSectorViewer.BootSectorViewerForm();
        BootSectorWnd.Show();
    }

    // Add a boot entry for the NT loader files in a user selected folder
    private void ntBootEntry_Click(object sender, EventArgs e)
    {
        // Confirm the action
        if (IsUefiBoot == true)
        {
            // The extra Yes/No warning appears only on UEFI; on BIOS the dialog for choosing a
            // folder follows at once.
            DialogResult UefiWarningResult;

            UefiWarningResult = MessageBox.Show(StringResources.DecodeString(9077167)
                            , StringResources.DecodeString(9077088)
                            , MessageBoxButtons.YesNo
                            , MessageBoxIcon.Warning);
            if (UefiWarningResult == DialogResult.No)
            {
                return;
            }
        }

        // Ask for the folder that holds the loader files
        FolderBrowserDialog FolderDialog = new FolderBrowserDialog();
        FolderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
        FolderDialog.ShowNewFolderButton = false;
        FolderDialog.Description = StringResources.DecodeString(9077074);

        // Exit if the user cancels the operation
        DialogResult dialogResult = FolderDialog.ShowDialog();
        if (dialogResult != DialogResult.OK)
        {
            return;
        }

        // Figure out the Windows Version we found
        string strSysDrive = FolderDialog.SelectedPath.Substring(0, 2);
        // Splits the selected path after its first two characters. Example: "D:\boot" gives
        // strSysDrive "D:" and strDirPath "\boot"; selecting the drive root "D:\" gives "D:" and
        // "\".
        string strDirPath = FolderDialog.SelectedPath.Substring(2, FolderDialog.SelectedPath.Length - 2);

        // The same file suffix is used for the existence check and for reading the version, so
        // both refer to one file.
        if (File.Exists(FolderDialog.SelectedPath + StringResources.DecodeString(9077020)) == false)
        {
            MessageBox.Show(StringResources.DecodeString(9076991) + strSysDrive + strDirPath,
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);

            return;
        }

        FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(FolderDialog.SelectedPath
                                                                    + StringResources.DecodeString(9077020));
        // The version text comes from the file's version resource.
        string strBootManagerVer = VersionInfo.FileVersion;

        // Reject the versions that are not supported
        if (strBootManagerVer.StartsWith(StringResources.DecodeString(9076921)) == true ||
            strBootManagerVer.StartsWith(StringResources.DecodeString(9076913)) == true)
        {
            // Two rejected version prefixes share the leading text and drive in the message and
            // differ only in the trailing text from the other rejection below.
            MessageBox.Show(StringResources.DecodeString(9076904)
                                + strSysDrive
                                + StringResources.DecodeString(9076872),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);

            return;
        }

        // The version must start with the same prefix quickFix_Click uses to fill
        // ActivePartitionDriveList.
        if (strBootManagerVer.StartsWith(StringResources.DecodeString(9083015)) == false)
        {
            MessageBox.Show(StringResources.DecodeString(9076904)
                            + strSysDrive
                            + StringResources.DecodeString(9076845),
                        StringResources.DecodeString(9082370),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

            return;
        }

        // The result of PrepareNTBoot is not checked directly; BootFileExists decides afterwards
        // whether an entry is created.
        RepairLib.NTBoot.PrepareNTBoot(strSysDrive, strDirPath);

        // Looks on the boot device stored in the constructor, not on the selected drive.
        if (true == BootFileExists())
        {
            CreateBootEntry(strSysDrive);
        }
        else
        {
            MessageBox.Show(StringResources.DecodeString(9076825),
                            StringResources.DecodeString(9082370),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
        }
    }

    // Create a boot entry for the given drive
    private void CreateBootEntry(string strSysDrive)
    {
        // First tries one command that uses a fixed entry id. If RunExternalExe throws, it runs an
        // alternative command and reads the id from its output. Three more commands then configure
        // the entry with that id. Any exception from the later steps lands in the outer catch and
        // is shown as is.
        string strOutput = string.Empty;
        string strEntryGuid = string.Empty;
        try
        {
            try
            {
                strOutput = RepairLib.CmdAndReturn.RunExternalExe(StringResources.DecodeString(9083556),
                                                                  StringResources.DecodeString(9078706) + strSysDrive + StringResources.DecodeString(9078667));
                // On this path the id is a fixed value, not read from the command output.
                strEntryGuid = StringResources.DecodeString(9078659);
            }
            catch
            {
                strOutput = RepairLib.CmdAndReturn.RunExternalExe(StringResources.DecodeString(9083556),
                                                                  StringResources.DecodeString(9078645) + strSysDrive + StringResources.DecodeString(9078667));
                int nIndex = strOutput.LastIndexOf(StringResources.DecodeString(9078608));
                // A marker at position 0 is treated like a missing one, because only positions
                // above 0 are accepted.
                if (nIndex <= 0)
                {
                    MessageBox.Show(StringResources.DecodeString(9078600) + strSysDrive,
                                    StringResources.DecodeString(9081391),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                }
                // 38 characters covers an id in braces: 32 hex digits, 4 hyphens and 2 braces,
                // starting at the marker found.
                strEntryGuid = strOutput.Substring(nIndex, 38);
            }

            // The output of these three calls is ignored; only an exception stops the sequence
            // before the success message.
            RepairLib.CmdAndReturn.RunExternalExe(StringResources.DecodeString(9083556),
                                                  StringResources.DecodeString(9078552) + strEntryGuid + StringResources.DecodeString(9078540) + strSysDrive);
            RepairLib.CmdAndReturn.RunExternalExe(StringResources.DecodeString(9083556),
                                                  StringResources.DecodeString(9078552) + strEntryGuid + StringResources.DecodeString(9078515));
            RepairLib.CmdAndReturn.RunExternalExe(StringResources.DecodeString(9083556),
                                                  StringResources.DecodeString(9078496) + strEntryGuid + StringResources.DecodeString(9078475));

            MessageBox.Show(StringResources.DecodeString(9078459) + strSysDrive + StringResources.DecodeString(9078424) + strEntryGuid,
                            StringResources.DecodeString(9082046),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message,
                            StringResources.DecodeString(9078400),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
    }

    // Check that the boot file is present on the boot device
    private bool BootFileExists()
    {
        // The same prefix as in PrepareActivePartitionBoot turns the stored BootDevice into a path
        // that File.Exists can check, with a fixed file suffix added.
        string strBootDevicePath = StringResources.DecodeString(9077315) + BootDevice;
        return File.Exists(strBootDevicePath + StringResources.DecodeString(9078366));
    }
}
