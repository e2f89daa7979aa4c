/*
 * Drives the main window's BCD backup and restore buttons through Dialogs. Each test fills the
 * dialog's path box and collects the message boxes that follow as "caption|text" strings. Backup
 * must create the target folder before it reports a launch failure naming the program path and the
 * backup path. Restore must name a missing file, report the launch for an existing one, and show
 * no message on cancel. A BIOS firmware setting must leave clean restore disabled, and
 * Util.isFileNameOK's rules are tested directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RepairLib;
using Xunit;

public class BackupRestoreTests
{
    [Fact]
    public void BackUpCreatesTheFolderThenReportsTheLaunchErrorWithThePath()
    {
        // A fresh GUID-named folder does not exist beforehand, so the Directory.Exists check
        // proves the backup created it.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string backup = Path.Combine(folder, "bcd.bak");
        MainForm form = Dialogs.OpenMainForm();
        List<string> messages = Dialogs.Click(form, "backupBcdButton", dialog => Dialogs.Fill(dialog, "pathBox", backup));
        form.Close();

        Assert.True(Directory.Exists(folder));
        // A non-recursive Directory.Delete throws unless the folder is empty, so this also shows
        // nothing was left inside it.
        Directory.Delete(folder);
        string program = Util.MakeExePath(Application.StartupPath, "X0X");
        Assert.Single(messages);
        Assert.StartsWith("X0X|X0X" + program + "X0XX0X" + backup + "X0X", messages[0]);
    }

    [Fact]
    public void FileNameRules()
    {
        Assert.False(Util.isFileNameOK(string.Empty));
        // The rest of the path is a valid temp path, so the rejection rests on the embedded NUL
        // character alone.
        Assert.False(Util.isFileNameOK(Path.GetTempPath() + "bcd\0.bak"));
        Assert.True(Util.isFileNameOK(Path.Combine(Path.GetTempPath(), "bcd.bak")));
    }

    [Fact]
    public void RestoreNamesAMissingFileAndReportsTheLaunchErrorForAnExistingOne()
    {
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string existing = Path.GetTempFileName();
        // The value is captured inside the answer callback because the dialog is already closed
        // when Click returns.
        bool cleanRestoreEnabled = false;
        MainForm form = Dialogs.OpenMainForm();
        List<string> missingMessages = Dialogs.Click(form, "restoreBcdButton", dialog =>
        {
            cleanRestoreEnabled = Dialogs.Find<CheckBox>(dialog, "cleanRestoreBox").Enabled;
            Dialogs.Fill(dialog, "pathBox", missing);
        });
        // Path.GetTempFileName creates an empty file, so this path exists and restore goes on to
        // the launch instead of naming a missing file.
        List<string> existingMessages = Dialogs.Click(form, "restoreBcdButton", dialog => Dialogs.Fill(dialog, "pathBox", existing));
        form.Close();
        File.Delete(existing);

        Assert.True(cleanRestoreEnabled);
        // The missing file yields exactly one message, naming the path, with no launch error after
        // it.
        Assert.Equal(new[] { "X0X|X0X" + missing + "X0X" }, missingMessages);
        Assert.Single(existingMessages);
        Assert.Contains("X0X" + Util.MakeExePath(Application.StartupPath, "X0X") + "X0XX0X" + existing, existingMessages[0]);
    }

    [Fact]
    public void CleanRestoreIsNotOfferedOnBiosAndCancelDoesNothing()
    {
        using (Dialogs.Setting("KERNEL32_FIRMWARE", "BIOS"))
        {
            bool cleanRestoreEnabled = true;
            MainForm form = Dialogs.OpenMainForm();
            List<string> messages = Dialogs.Click(form, "restoreBcdButton", dialog =>
            {
                cleanRestoreEnabled = Dialogs.Find<CheckBox>(dialog, "cleanRestoreBox").Enabled;
                // Cancel must close the dialog without any message box, which Assert.Empty checks.
                Dialogs.FindButton(dialog, "Cancel").PerformClick();
            });
            form.Close();

            Assert.False(cleanRestoreEnabled);
            Assert.Empty(messages);
        }
    }
}
