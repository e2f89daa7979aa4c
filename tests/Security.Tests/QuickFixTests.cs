/*
 * Covers the quick-fix and NT boot entry buttons, reading the message boxes they raise. It also
 * tests the helpers behind them directly. DiskNative.GetActivePartition is read from the default
 * disk and from a zeroed sector. NTBoot.PrepareNTSystemFiles copies loader files only once ntldr
 * is present. CmdAndReturn.RunExternalExe returns a program's output and throws on a failing exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RepairLib;
using Xunit;

public class QuickFixTests
{
    [Fact]
    public void QuickFixFindsNoWindowsInstallation()
    {
        MainForm form = Dialogs.OpenMainForm();
        List<string> messages = Dialogs.Click(form, "quickFixButton");
        form.Close();

        // With no Windows installation found, the button shows one message and does nothing else.
        Assert.Equal(new[] { "X0X|X0X" }, messages);
    }

    [Fact]
    public void NtBootEntryAsksOnUefiThenWarnsThatTheBootFileIsMissing()
    {
        // The trailing separator is trimmed so the folder text in the message matches this string
        // exactly.
        string folder = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
        MainForm form = Dialogs.OpenMainForm();
        bool folderAsked = false;
        // Answering No to the question must stop before the folder dialog opens, so the answer
        // callback never runs.
        List<string> refused = Dialogs.Click(form, "ntBootEntryButton", dialog => folderAsked = true, "No");
        // Answering Yes leads to the folder dialog, where the temp folder is chosen. The second
        // message names that folder because the boot file is missing there.
        List<string> messages = Dialogs.Click(form, "ntBootEntryButton", dialog => Dialogs.ChooseFolder(dialog, folder), "Yes");
        form.Close();

        Assert.Equal(new[] { "X0X|X0X" }, refused);
        Assert.False(folderAsked);
        Assert.Equal(new[] { "X0X|X0X", "X0X|X0X" + folder }, messages);
    }

    [Fact]
    public void ActivePartitionOfTheFirstDisk()
    {
        Assert.Equal(@"\Device\Harddisk0\Partition2", DiskNative.GetActivePartition());

        string disk = Path.GetTempFileName();
        // A zeroed sector of DiskNative.SectorSize has no active entry, so the result is an empty
        // string.
        File.WriteAllBytes(disk, new byte[DiskNative.SectorSize]);
        using (Dialogs.Setting("KERNEL32_DISKS", disk))
        {
            Assert.Equal(string.Empty, DiskNative.GetActivePartition());
        }
        File.Delete(disk);
    }

    [Fact]
    public void LoaderFilesAreCopiedOnlyWhenBothArePresent()
    {
        string windows = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string target = windows + "-boot";
        Directory.CreateDirectory(windows);
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(windows, "NTDETECT.COM"), "detect");
        try
        {
            // Only NTDETECT.COM exists here, so the call returns false without ntldr.
            Assert.False(NTBoot.PrepareNTSystemFiles(windows, target, string.Empty));

            File.WriteAllText(Path.Combine(windows, "ntldr"), "loader");
            File.WriteAllText(Path.Combine(windows, "boot.ini"), "[boot loader]");
            // The source is now given as the parent folder plus a relative part beginning with a
            // separator. For temp/abc this is temp and \abc, and the files are still found and
            // copied into target unchanged.
            Assert.True(NTBoot.PrepareNTSystemFiles(Path.GetDirectoryName(windows), target, Path.DirectorySeparatorChar + Path.GetFileName(windows)));
            Assert.Equal("loader", File.ReadAllText(Path.Combine(target, "ntldr")));
            Assert.Equal("detect", File.ReadAllText(Path.Combine(target, "NTDETECT.COM")));
            Assert.Equal("[boot loader]", File.ReadAllText(Path.Combine(target, "boot.ini")));
        }
        finally
        {
            Directory.Delete(windows, true);
            Directory.Delete(target, true);
        }
    }

    [Fact]
    public void ExternalProgramOutputIsReturnedAndAFailureThrows()
    {
        // The program's output comes back as written, trailing newline included; a nonzero exit
        // code throws.
        Assert.Equal("entry {guid}\n", CmdAndReturn.RunExternalExe("/bin/sh", "-c \"echo entry {guid}\""));
        Assert.ThrowsAny<Exception>(() => CmdAndReturn.RunExternalExe("/bin/sh", "-c \"exit 3\""));
    }
}
