using System;
using System.IO;

namespace RepairLib
{
    // Copies the NT loader files for a legacy boot entry
    public static class NTBoot
    {
        // Copy ntldr, NTDETECT.COM and boot.ini (when present) from drive + folder to targetPath
        public static bool PrepareNTSystemFiles(string drive, string targetPath, string folder)
        {
            string source = drive + folder;
            try
            {
                File.Copy(Path.Combine(source, "ntldr"), Path.Combine(targetPath, "ntldr"), true);
                File.Copy(Path.Combine(source, "NTDETECT.COM"), Path.Combine(targetPath, "NTDETECT.COM"), true);
                if (File.Exists(Path.Combine(source, "boot.ini")))
                {
                    File.Copy(Path.Combine(source, "boot.ini"), Path.Combine(targetPath, "boot.ini"), true);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        // Copy the loader files to the boot partition
        public static bool PrepareNTBoot(string sysDrive, string dirPath)
        {
            return PrepareNTSystemFiles(sysDrive, @"\\?\GLOBALROOT" + Util.GetBootDevice(), dirPath);
        }
    }
}
