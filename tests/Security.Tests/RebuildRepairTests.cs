/*
 * Exercises the main window's repair buttons and Util.NT_DLL_VistaOrLater. Test Windows folders
 * are built by copying an assembly to System32/ntdll.dll. In these tests the test assembly counts
 * as Vista or later and MainForm's assembly does not. The rebuild dialog is run with an empty, a
 * missing, an older and a newer folder in turn. Only the last gets as far as the launch, and the
 * others stop with a message naming the folder. The boot-code repair must stay silent on cancel
 * and report one launch error with every option set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RepairLib;
using Xunit;

public class RebuildRepairTests
{
    // A Windows folder whose System32/ntdll.dll is a copy of the given assembly
    private static string WindowsFolder(Type assemblyType)
    {
        string windows = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(windows, "System32"));
        // NT_DLL_VistaOrLater judges the folder only by this copied file, so the assembly chosen
        // decides the outcome.
        File.Copy(assemblyType.Assembly.Location, Path.Combine(windows, "System32", "ntdll.dll"));
        return windows;
    }

    [Fact]
    public void RebuildChecksTheWindowsFolderBeforeTheLaunch()
    {
        string vista = WindowsFolder(typeof(RebuildRepairTests));
        string older = WindowsFolder(typeof(MainForm));
        string missing = vista + "-missing";
        MainForm form = Dialogs.OpenMainForm();
        // Each rebuild fills the language and firmware boxes the same way, so only the folder
        // varies between the four runs.
        Func<string, List<string>> rebuild = folder => Dialogs.Click(form, "repairBcdButton", dialog =>
        {
            Dialogs.Find<ComboBox>(dialog, "languageBox").Text = "en-US";
            Dialogs.Find<ComboBox>(dialog, "firmwareBox").SelectedItem = "UEFI";
            Dialogs.Fill(dialog, "osFolderBox", folder);
        });
        List<string> empty = rebuild(string.Empty);
        List<string> notThere = rebuild(missing);
        List<string> tooOld = rebuild(older);
        List<string> launch = rebuild(vista);
        form.Close();
        Directory.Delete(vista, true);
        Directory.Delete(older, true);

        Assert.Equal(new[] { "X0X|X0X" }, empty);
        // The missing folder and the too-old folder each get one message with the path in its
        // text, before any launch is tried.
        Assert.Equal(new[] { "X0X|" + missing + "X0X" }, notThere);
        Assert.Equal(new[] { "X0X|" + older + "X0X" }, tooOld);
        Assert.Single(launch);
        Assert.StartsWith("X0X|X0X", launch[0]);
        // Unlike the two refusals, the launch error does not repeat the folder path but carries
        // further text.
        Assert.DoesNotContain(vista, launch[0]);
        Assert.True(launch[0].Length > "X0X|X0X".Length);
    }

    [Fact]
    public void VistaOrLaterRules()
    {
        string vista = WindowsFolder(typeof(RebuildRepairTests));
        string older = WindowsFolder(typeof(MainForm));
        try
        {
            Assert.True(Util.NT_DLL_VistaOrLater(vista));
            Assert.False(Util.NT_DLL_VistaOrLater(older));
            // The check must be given the Windows folder itself; passing its System32 subfolder
            // gives false.
            Assert.False(Util.NT_DLL_VistaOrLater(Path.Combine(vista, "System32")));
        }
        finally
        {
            Directory.Delete(vista, true);
            Directory.Delete(older, true);
        }
    }

    [Fact]
    public void RepairBootCodeWithEveryOptionReportsTheLaunchError()
    {
        MainForm form = Dialogs.OpenMainForm();
        // Cancelling the dialog must show no message.
        List<string> cancelled = Dialogs.Click(form, "repairBootButton", dialog => Dialogs.FindButton(dialog, "Cancel").PerformClick());
        List<string> messages = Dialogs.Click(form, "repairBootButton", dialog =>
        {
            // Every option is set together, so one run covers the full argument set before the
            // launch fails.
            Dialogs.Find<RadioButton>(dialog, "nt52Button").Checked = true;
            Dialogs.Find<CheckBox>(dialog, "forceBox").Checked = true;
            Dialogs.Find<CheckBox>(dialog, "fixMbrBox").Checked = true;
            Dialogs.Fill(dialog, "driveBox", "C:");
        });
        form.Close();

        Assert.Empty(cancelled);
        Assert.Single(messages);
        Assert.StartsWith("X0X|X0X", messages[0]);
    }
}
