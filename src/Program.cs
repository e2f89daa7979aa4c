/*
 * Starts a Windows Forms application: it installs handlers for unhandled exceptions on any thread
 * and on the UI thread, starts a background version check, and opens the main form only when the
 * process runs as an Administrator, otherwise showing a warning. Both exception handlers build
 * their text through UnhandledExceptionMessage, which also appends it to a log file, and every
 * user-visible string comes from StringResources.DecodeString by numeric id.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using RepairLib;

static class Program
{
    private static string NewLine = Environment.NewLine;

    [STAThread]
    internal static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Registered before the version thread starts, so an exception escaping that thread also
        // reaches OnUnhandledException.
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        Application.ThreadException += OnThreadException;
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        VersionCheck vc = new VersionCheck(StringResources.DecodeString(9081441),
            Application.ProductVersion,
            Application.StartupPath);
        // The version check runs on its own background thread, so the window does not wait on the
        // network and a stalled request does not keep the process alive.
        Thread verThread = new Thread(vc.CheckForNewVersion);
        verThread.IsBackground = true;
        verThread.Start();
        // Without Administrator rights only the warning box is shown; Main then returns and the
        // background version thread ends with the process.
        if (IsAdmin())
        {
            Application.Run(new MainForm());
        }
        else
        {
            MessageBox.Show(StringResources.DecodeString(9081431), Application.ProductName,
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>
    /// Check if running as Administrator
    /// </summary>
    private static bool IsAdmin()
    {
        WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Handles exceptions
    /// </summary>
    public static void OnUnhandledException(object sender,
        UnhandledExceptionEventArgs args)
    {
        // The finally block exits the application even when building the message or writing the
        // log throws.
        try
        {
            string msg = UnhandledExceptionMessage((Exception)args.ExceptionObject);
            MessageBox.Show(msg, StringResources.DecodeString(9081391), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            Application.Exit();
        }
    }

    public static void OnThreadException(object sender,
        ThreadExceptionEventArgs args)
    {
        // Starts as Abort so that if building or showing the message throws, the finally block
        // still exits; Retry and Ignore both leave the application running.
        DialogResult result = DialogResult.Abort;
        try
        {
            string msg = UnhandledExceptionMessage(args.Exception);
            result = MessageBox.Show(msg, StringResources.DecodeString(9081373),
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Hand);
        }
        finally
        {
            if (result == DialogResult.Abort)
            {
                Application.Exit();
            }
        }
    }

    private static string UnhandledExceptionMessage(Exception exception)
    {
        // The log path is the user's documents folder plus a decoded suffix, and the same path is
        // quoted inside the message so the user can find the log.
        string logPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        logPath += StringResources.DecodeString(9081349);
        string quote = StringResources.DecodeString(9081277);
        string message = string.Concat(new string[]
        {
            NewLine,
            StringResources.DecodeString(9081323),
            NewLine,
            StringResources.DecodeString(9081311),
            NewLine,
            quote,
            logPath,
            quote,
            NewLine,
            StringResources.DecodeString(9081269),
            NewLine,
            StringResources.DecodeString(9081237),
            NewLine,
            NewLine,
            StringResources.DecodeString(9081220),
            Application.ProductName,
            StringResources.DecodeString(9081192),
            Application.ProductVersion,
            NewLine,
            StringResources.DecodeString(9081184),
            Environment.OSVersion.ToString(),
            NewLine,
            exception.Message,
            NewLine,
            exception.StackTrace,
            NewLine
        });
        // The file is opened for appending, so each failure adds a report after earlier ones; if
        // writing fails, the exception goes back to the calling handler.
        StreamWriter writer = new StreamWriter(logPath, true);
        writer.Write(message);
        writer.Flush();
        writer.Close();
        return message;
    }
}
