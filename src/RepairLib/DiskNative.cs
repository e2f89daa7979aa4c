/*
 * Opens raw disk devices read-only through CreateFile, reads the first 512-byte sector with
 * ReadFile and closes the handle again; each public method opens and closes its own handle, so no
 * handle outlives a call. DiskExists only probes whether the open succeeds. ReadBootSector turns a
 * failed open, a failed read or a short read into an exception. GetActivePartition reads
 * PhysicalDrive0, maps the first entry whose flag is 0x80 to a partition device path, and returns
 * empty on any failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace RepairLib
{
    // Raw reads of a disk's first sector through kernel32
    public static class DiskNative
    {
        public const int SectorSize = 512;
        // The partition table: four entries of 16 bytes, the boot flag first
        public const int PartitionTable = 446;

        private const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// Sharing both reading and writing lets the open succeed while other handles already have
        /// the disk open.
        /// </summary>
        private const uint FILE_SHARE_READ_WRITE = 3;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// CreateFile signals failure with this value, not with a zero handle.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("Kernel32.dll", SetLastError=true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
                                                uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("Kernel32.dll", SetLastError=true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("Kernel32.dll", SetLastError=true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// OPEN_EXISTING makes the open fail instead of creating anything when the device path does
        /// not exist.
        /// </summary>
        private static IntPtr OpenDisk(string device)
        {
            return CreateFile(device, GENERIC_READ, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        // True when the disk, e.g. \\.\PhysicalDrive0, can be opened
        public static bool DiskExists(string device)
        {
            IntPtr handle = OpenDisk(device);
            if (handle == INVALID_HANDLE_VALUE)
            {
                return false;
            }

            CloseHandle(handle);
            return true;
        }

        // Read sector 0 of the disk; throws when it can't be read whole
        public static byte[] ReadBootSector(string device)
        {
            IntPtr handle = OpenDisk(device);
            if (handle == INVALID_HANDLE_VALUE)
            {
                // GetLastWin32Error holds CreateFile's error because the import sets
                // SetLastError=true and nothing else is called in between.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                byte[] sector = new byte[SectorSize];
                int read;
                if (ReadFile(handle, sector, SectorSize, out read, IntPtr.Zero) == false)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // ReadFile can succeed with fewer bytes than asked for. Rejecting that case lets
                // callers index up to byte 511 without checking.
                if (read != SectorSize)
                {
                    throw new IOException(device + ": read " + read + " of " + SectorSize + " bytes of sector 0");
                }

                return sector;
            }
            finally
            {
                // The handle is closed on the normal return and on both throws.
                CloseHandle(handle);
            }
        }

        // Device path of the active partition on the first disk, or empty
        public static string GetActivePartition()
        {
            try
            {
                byte[] sector = ReadBootSector(@"\\.\PhysicalDrive0");
                for (int entry = 0; entry < 4; entry++)
                {
                    // Only the boot flag is checked, and the first active slot wins; slot index 0
                    // becomes Partition1, slot index 2 becomes Partition3.
                    if (sector[PartitionTable + 16 * entry] == 0x80)
                    {
                        return @"\Device\Harddisk0\Partition" + (entry + 1);
                    }
                }
            }
            catch (Exception)
            {
            }

            // A failed read and a table with no active entry both end here with the same empty
            // result.
            return string.Empty;
        }
    }
}
