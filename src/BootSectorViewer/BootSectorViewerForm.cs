/*
 * Lists the physical disks that can be opened, reads the chosen disk's first 512 bytes through
 * DiskNative and shows them as text. The constructor fills diskBox, and selecting its first item
 * raises SelectedIndexChanged. The handler passes the bytes from DiskNative.ReadBootSector to
 * DescribeSector, which decodes the four partition entries, checks the last two bytes and appends
 * a hex dump. A read error replaces the text with its message.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RepairLib;

namespace BootSectorViewer
{
    // Shows sector 0 of each disk: a hex dump, the partition table and the signature
    public class BootSectorViewerForm : Form
    {
        private ComboBox diskBox;
        private TextBox sectorBox;

        public BootSectorViewerForm()
        {
            InitializeComponent();

            // List the disks as long as they open
            for (int disk = 0; DiskNative.DiskExists(@"\\.\PhysicalDrive" + disk); disk++)
            {
                diskBox.Items.Add(@"\\.\PhysicalDrive" + disk);
            }

            // With no disks the box stays empty, nothing is read and sectorBox stays blank.
            if (diskBox.Items.Count > 0)
            {
                // Changing from -1 to 0 raises SelectedIndexChanged, so the first disk is shown at
                // startup. The handler is attached in InitializeComponent, which has to run before
                // this line.
                diskBox.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            this.diskBox = new ComboBox();
            this.sectorBox = new TextBox();
            this.SuspendLayout();
            //
            // diskBox
            //
            this.diskBox.Dock = DockStyle.Top;
            this.diskBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.diskBox.Name = "diskBox";
            this.diskBox.TabIndex = 0;
            this.diskBox.SelectedIndexChanged += new EventHandler(this.diskBox_SelectedIndexChanged);
            //
            // sectorBox
            //
            this.sectorBox.Dock = DockStyle.Fill;
            this.sectorBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.sectorBox.Multiline = true;
            this.sectorBox.Name = "sectorBox";
            this.sectorBox.ReadOnly = true;
            this.sectorBox.ScrollBars = ScrollBars.Vertical;
            this.sectorBox.TabIndex = 1;
            //
            // BootSectorViewerForm
            //
            this.ClientSize = new Size(560, 520);
            this.Controls.Add(this.sectorBox);
            this.Controls.Add(this.diskBox);
            this.Name = "BootSectorViewerForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Boot Sector Viewer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Show the chosen disk's sector 0, or the error that reading it gave
        private void diskBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any failure from ReadBootSector, such as a Win32Exception or an IOException for
                // a short read, is caught below and only its message is shown.
                sectorBox.Text = DescribeSector(DiskNative.ReadBootSector((string)diskBox.SelectedItem));
            }
            catch (Exception ex)
            {
                sectorBox.Text = ex.Message;
            }
        }

        // The sector's four partition entries, whether the 55AA signature is there, and a hex dump
        public static string DescribeSector(byte[] sector)
        {
            // The sector must hold at least 512 bytes, because the signature and dump index up to
            // byte 511.
            StringBuilder text = new StringBuilder();
            for (int entry = 0; entry < 4; entry++)
            {
                // Each entry is 16 bytes; for example, the third entry (entry 2) starts at 446 +
                // 32 = 478.
                int offset = DiskNative.PartitionTable + 16 * entry;
                text.Append("Partition ").Append(entry + 1).Append(": ");
                // Type 0 marks an unused entry
                if (sector[offset + 4] == 0)
                {
                    text.AppendLine("empty");
                }
                else
                {
                    // Only a boot flag of exactly 0x80 counts as active. Bytes 8 to 11 are the
                    // first sector and bytes 12 to 15 the count, read by BitConverter in the
                    // machine's byte order.
                    text.AppendLine(string.Format("{0}, type 0x{1:X2}, first sector {2}, {3} sectors",
                                                  (sector[offset] == 0x80) ? "active" : "not active",
                                                  sector[offset + 4],
                                                  BitConverter.ToUInt32(sector, offset + 8),
                                                  BitConverter.ToUInt32(sector, offset + 12)));
                }
            }

            // Bytes 510 and 511 are the last two bytes of the 512-byte sector.
            bool signature = sector[510] == 0x55 && sector[511] == 0xAA;
            text.AppendLine("Signature 55AA: " + (signature ? "present" : "missing")).AppendLine();
            // 512 / 16 gives 32 rows; offsets run from 000 to 1F0, and the dashes of
            // BitConverter.ToString ("55-AA") become spaces.
            for (int row = 0; row < DiskNative.SectorSize; row += 16)
            {
                text.Append(row.ToString("X3")).Append(": ").AppendLine(BitConverter.ToString(sector, row, 16).Replace('-', ' '));
            }

            return text.ToString();
        }
    }
}
