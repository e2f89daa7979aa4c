/*
 * Starts the program and its main window under different firmware and drive-letter settings. The
 * tests check that on UEFI the boot partition is mapped to a free letter, announced, and unmapped
 * when the window closes. Letters are read back through QueryDosDevice. Further tests cover the
 * launch buttons, the version check against a one-request local HTTP server, and the drive-letter
 * helpers on their own. The crash handler must show the report and write the same text to a log
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RepairLib;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The device path that the boot partition has in these tests.
    /// </summary>
    private const string BootVolume = @"\Device\HarddiskVolume1";

    [DllImport("Kernel32.dll")]
    private static extern int QueryDosDevice(string name, StringBuilder target, int max);

    // What a drive letter stands for on the stand-in machine, or empty
    private static string Target(string drive)
    {
        StringBuilder target = new StringBuilder(260);
        // QueryDosDevice returns 0 when the name has no mapping, and the target is then reported
        // as empty.
        return QueryDosDevice(drive, target, 260) == 0 ? string.Empty : target.ToString();
    }

    [Fact]
    public void StartMapsTheBootPartitionAndEscapeClosesAndUnmapsIt()
    {
        string mappedWhileOpen = null;
        // The answer callback gets the main window once it is visible, so reading Z: there sees
        // the mapping while the program is still running.
        List<string> messages = Dialogs.Run(Program.Main, form =>
        {
            mappedWhileOpen = Target("Z:");
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            // OnKeyDown is protected, so it is invoked through reflection to deliver Escape
            // without a real key press.
            onKeyDown.Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
        });

        // Exactly one message is shown at start, naming Z:\, the letter the boot partition was
        // given.
        Assert.Equal(new[] { @"X0X|X0XZ:\" }, messages);
        Assert.Equal(BootVolume, mappedWhileOpen);
        Assert.Equal(string.Empty, Target("Z:"));
    }

    /// <summary>
    /// On BIOS nothing is mapped and nothing is shown. On UEFI with the boot volume already at S:,
    /// one message names S and Z: stays free.
    /// </summary>
    [Theory]
    [InlineData("BIOS", @"C:=\Device\HarddiskVolume2", new string[0])]
    [InlineData("UEFI", @"C:=\Device\HarddiskVolume2;S:=\Device\HarddiskVolume1", new[] { "X0X|X0XSX0X" })]
    public void NothingIsMappedOnBiosOrWhenTheBootPartitionHasALetter(string firmware, string devices, string[] expected)
    {
        using (Dialogs.Setting("KERNEL32_FIRMWARE", firmware))
        using (Dialogs.Setting("KERNEL32_DOS_DEVICES", devices))
        {
            List<string> messages = new List<string>();
            MainForm form = Dialogs.OpenMainForm(messages);
            Assert.Equal(string.Empty, Target("Z:"));
            form.Close();
            Assert.Equal(expected, messages);
            // S: resolves to the boot volume only in the row whose device list ends with
            // HarddiskVolume1.
            Assert.Equal(devices.EndsWith("1") ? BootVolume : string.Empty, Target("S:"));
        }
    }

    [Theory]
    [InlineData("systemToolButton", 1)]
    [InlineData("commandPromptButton", 1)]
    [InlineData("webSiteButton", 0)]
    public void LaunchButtonsReportTheLaunchErrorExceptTheWebSite(string button, int errors)
    {
        MainForm form = Dialogs.OpenMainForm();
        List<string> messages = Dialogs.Click(form, button);
        form.Close();

        Assert.Equal(errors, messages.Count);
        Assert.All(messages, message => Assert.StartsWith("X0X|X0X", message));
    }

    [Theory]
    [InlineData("99.0", 1)]
    [InlineData("1.2.3.4", 0)]
    [InlineData("<html>moved</html>", 0)]
    public void VersionCheckTellsOnlyOfANewerVersion(string published, int messages)
    {
        // Listening on port 0 lets the system pick a free port, which is released again and handed
        // to HttpListener.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Thread server = new Thread(() =>
            {
                // Serves exactly one request, whatever its path, with the published text as the
                // body.
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.ASCII.GetBytes(published);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            server.IsBackground = true;
            server.Start();

            // The current version is 1.2.3.4. A published 99.0 is newer and gives one message,
            // while an equal version or an HTML body gives none.
            VersionCheck check = new VersionCheck(url + "version.txt", "1.2.3.4", string.Empty);
            Assert.Equal(messages, Dialogs.Run(check.CheckForNewVersion).Count);
            // Join checks within five seconds that the version file was actually requested.
            Assert.True(server.Join(5000));
        }
    }

    [Fact]
    public void DriveLetterRulesAndMappingToTheLastFreeLetter()
    {
        // C: and Z: are taken, so Y: is the last free letter.
        using (Dialogs.Setting("KERNEL32_DOS_DEVICES", @"C:=\Device\HarddiskVolume2;Z:=\Device\CdRom0"))
        {
            Assert.Equal("C", Util.GetDriveLetterForVolume(new StringBuilder(@"\Device\HarddiskVolume2")));
            Assert.Equal(string.Empty, Util.GetDriveLetterForVolume(new StringBuilder(BootVolume)));

            // Z: holds the CD device, so the mapping falls back to Y: and returns it as Y:\.
            Assert.Equal(@"Y:\", Util.MapBootDriveUEFI());
            Assert.Equal("Y", Util.GetDriveLetterForVolume(new StringBuilder(BootVolume)));
            Util.UnMapBootDriveUEFI(@"Y:\");
            Assert.Equal(string.Empty, Target("Y:"));
            // Unmapping Y: must leave the other mapping on Z: untouched.
            Assert.Equal(@"\Device\CdRom0", Target("Z:"));
        }
    }

    [Fact]
    public void CrashReportIsShownAndAppendedToTheLog()
    {
        string log = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "X0X";
        // Deleting the log first makes its content exactly this one report.
        File.Delete(log);
        try
        {
            List<string> messages = Dialogs.Run(() => Program.OnThreadException(null,
                new ThreadExceptionEventArgs(new InvalidOperationException("disk gone"))), null, "Ignore");

            Assert.Single(messages);
            Assert.Contains("disk gone", messages[0]);
            // The log text must equal the message text, so the file holds exactly what was shown.
            Assert.Equal(messages[0], "X0X|" + File.ReadAllText(log));
        }
        finally
        {
            File.Delete(log);
        }
    }
}
