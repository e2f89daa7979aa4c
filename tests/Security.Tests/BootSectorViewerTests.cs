/*
 * Opens the boot-sector viewer from the main window, reads its disk list and sector text, closes
 * it, and checks that the main window stayed open. The tests check these against the default disk,
 * an empty disk file and a deleted disk file, which the KERNEL32_DISKS setting selects.
 * DescribeSector is also called directly on a hand-built 512-byte sector to test how partition
 * entries and the signature are decoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BootSectorViewer;
using Xunit;

public class BootSectorViewerTests
{
    // The viewer that the main window's button opens, with its disk list and text
    private static string[] OpenViewer(out string text)
    {
        MainForm form = Dialogs.OpenMainForm();
        Dialogs.Click(form, "bootSectorButton");
        // Single fails unless the button opened exactly one viewer.
        Form viewer = Application.OpenForms.OfType<BootSectorViewerForm>().Single();
        string[] disks = Dialogs.Find<ComboBox>(viewer, "diskBox").Items.Cast<string>().ToArray();
        text = Dialogs.Find<TextBox>(viewer, "sectorBox").Text;
        viewer.Close();
        Assert.Contains(form, Application.OpenForms.Cast<Form>());
        form.Close();
        return disks;
    }

    [Fact]
    public void ViewerShowsTheStandInDisk()
    {
        string text;
        Assert.Equal(new[] { @"\\.\PhysicalDrive0" }, OpenViewer(out text));
        Assert.Contains("Partition 2: active, type 0x07, first sector 206848, 4194304 sectors", text);
        Assert.Contains("Signature 55AA: present", text);
        Assert.Contains("1F0: 00 00 00 00 00 00 00 00 00 00 00 00 00 00 55 AA", text);
    }

    [Fact]
    public void ViewerShowsTheReadErrorOrNoDisk()
    {
        // The zero-byte file still counts as one disk, but reading its first sector returns 0 of
        // 512 bytes.
        string empty = Path.GetTempFileName();
        string text;
        using (Dialogs.Setting("KERNEL32_DISKS", empty))
        {
            Assert.Single(OpenViewer(out text));
            Assert.Contains("read 0 of 512 bytes", text);
        }
        // With the file deleted, the viewer lists no disk and leaves the text box empty.
        File.Delete(empty);
        using (Dialogs.Setting("KERNEL32_DISKS", empty))
        {
            Assert.Empty(OpenViewer(out text));
            Assert.Equal(string.Empty, text);
        }
    }

    [Fact]
    public void PartitionTableRules()
    {
        byte[] sector = new byte[512];
        // Partition entries start at offset 446 and are 16 bytes each, with the boot flag at byte
        // 0 and the type at byte 4. Entry 1 gets only the active flag, and its type stays 0, so it
        // is still described as empty. Bytes 510 and 511 stay zero, so the signature is reported
        // missing.
        sector[446] = 0x80;
        sector[446 + 16] = 0x80;
        sector[446 + 16 + 4] = 0x0C;
        string text = BootSectorViewerForm.DescribeSector(sector);

        Assert.Contains("Partition 1: empty", text);
        Assert.Contains("Partition 2: active, type 0x0C, first sector 0, 0 sectors", text);
        Assert.Contains("Signature 55AA: missing", text);
    }
}
