/*
 * Runs an external program with no window, returns its captured standard output, and turns a
 * nonzero exit code into an exception that carries the command line, the code and the output.
 */
using System;
using System.Diagnostics;

namespace RepairLib
{
    public static class CmdAndReturn
    {
        // Run a program without a window and return its output; a failed exit code throws
        public static string RunExternalExe(string exe, string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = exe;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();

            // Output is read to the end before WaitForExit, so a child that fills the pipe is not
            // left waiting for a reader. Standard error is not redirected and appears in neither
            // the result nor the exception.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new Exception(exe + " " + arguments + " ended with exit code " + process.ExitCode + Environment.NewLine + output);
            }

            return output;
        }
    }
}
