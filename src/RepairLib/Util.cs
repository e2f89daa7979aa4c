/*
 * Finds the system partition's NT device path in the registry and maps it to a free drive letter,
 * or removes that mapping, through DOS device definitions; it also finds the drive letter of a
 * volume, checks path names and finds Windows installations by their ntdll.dll. MapBootDriveUEFI
 * and UnMapBootDriveUEFI both read GetBootDevice, so removal matches the target that mapping set.
 * Call UnMapBootDriveUEFI with the root that MapBootDriveUEFI returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace RepairLib
{
    public static class Util
    {
        /// <summary>
        /// Raw target means the device string is used as given, an NT path rather than a Win32
        /// path.
        /// </summary>
        private const int DDD_RAW_TARGET_PATH = 1;
        private const int DDD_REMOVE_DEFINITION = 2;
        private const int DDD_EXACT_MATCH_ON_REMOVE = 4;

        [DllImport("Kernel32.dll", SetLastError=true)]
        private static extern int QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        [DllImport("Kernel32.dll", SetLastError=true)]
        private static extern bool DefineDosDevice(int dwFlags, string lpDeviceName, string lpTargetPath);

        // A Windows installation found on a drive
        public class DriveWindowsVersion
        {
            public string Drive;
            public string Description;
            public string Version;
        }

        // NT device path of the system partition, e.g. \Device\HarddiskVolume1
        public static string GetBootDevice()
        {
            using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
            {
                // A missing key or value gives an empty string, which MapBootDriveUEFI treats as
                // having no boot device.
                object value = (setup == null) ? null : setup.GetValue("SystemPartition");
                return (value == null) ? string.Empty : value.ToString();
            }
        }

        // Drive letter (without colon) whose target is the volume, or empty
        public static string GetDriveLetterForVolume(StringBuilder volume)
        {
            string target = volume.ToString();
            // Letters are tried from A, so the first letter whose target matches exactly wins.
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                StringBuilder device = new StringBuilder(260);
                // QueryDosDevice returns 0 for a letter with no definition, so such letters never
                // match.
                if (QueryDosDevice(letter + ":", device, device.Capacity) != 0 && device.ToString() == target)
                {
                    return letter.ToString();
                }
            }

            return string.Empty;
        }

        // Give the boot partition the last free drive letter and return its root
        public static string MapBootDriveUEFI()
        {
            string device = GetBootDevice();
            if (device == string.Empty)
            {
                return string.Empty;
            }

            // Searches downward, so with Z: free the result is "Z:\".
            for (char letter = 'Z'; letter >= 'A'; letter--)
            {
                string drive = letter + ":";
                if (QueryDosDevice(drive, new StringBuilder(260), 260) == 0)
                {
                    // A failed definition gives the same empty result as finding no free letter.
                    return DefineDosDevice(DDD_RAW_TARGET_PATH, drive, device) ? drive + @"\" : string.Empty;
                }
            }

            return string.Empty;
        }

        // Remove the drive letter that MapBootDriveUEFI defined
        public static void UnMapBootDriveUEFI(string path)
        {
            // Flags combine to 7; the first two characters of "Z:\" give "Z:", so path needs at
            // least two characters, and only a definition whose target equals the boot device is
            // removed.
            DefineDosDevice(DDD_REMOVE_DEFINITION | DDD_RAW_TARGET_PATH | DDD_EXACT_MATCH_ON_REMOVE,
                            path.Substring(0, 2), GetBootDevice());
        }

        // Check that the path can name a file
        public static bool isFileNameOK(string path)
        {
            // Null and empty are rejected before any Path call sees them.
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            // Only the part after the last separator is checked; on Windows "C:\logs\a*.txt" fails
            // here.
            return Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        // Path of an external program in the given folder
        public static string MakeExePath(string folder, string exe)
        {
            return Path.Combine(folder, exe);
        }

        // True when the Windows folder holds an ntdll.dll of version 6 (Vista) or later
        public static bool NT_DLL_VistaOrLater(string folder)
        {
            string ntdll = Path.Combine(folder, "System32", "ntdll.dll");
            // The existence test comes first so version info is read only from a file that is
            // present; 6.1 passes and 5.1 fails.
            return File.Exists(ntdll) && FileVersionInfo.GetVersionInfo(ntdll).FileMajorPart >= 6;
        }

        // List the Windows installations on the fixed drives
        public static void GetDriveOSList(List<DriveWindowsVersion> list)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Drives that are not ready are skipped before their label is read.
                if (drive.DriveType != DriveType.Fixed || drive.IsReady == false)
                {
                    continue;
                }

                string ntdll = Path.Combine(drive.RootDirectory.FullName, "Windows", "System32", "ntdll.dll");
                if (File.Exists(ntdll))
                {
                    DriveWindowsVersion entry = new DriveWindowsVersion();
                    // "C:\" becomes "C:".
                    entry.Drive = drive.Name.TrimEnd(Path.DirectorySeparatorChar);
                    entry.Description = drive.VolumeLabel;
                    // FileVersion is null when the file has no version resource.
                    entry.Version = FileVersionInfo.GetVersionInfo(ntdll).FileVersion ?? string.Empty;
                    // Entries are appended, so whatever the caller's list already holds remains.
                    list.Add(entry);
                }
            }
        }

        // Today's date as yyyyMMdd
        public static string ShortDateStr()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }
    }
}
