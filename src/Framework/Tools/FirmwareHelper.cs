/*
 * Flashes a firmware image into the EEPROM of a card reached through IFirmwareCard by sending
 * hex-string commands and checking each reply against a pattern. The public entry points ask the
 * user to confirm, get the image from a file dialog, a file or a buffer, and call the private
 * UpdateFirmware. That method unlocks, checks device ID and status, writes the image in 66-byte
 * chunks, reads it back for comparison and locks again. One static WaitDialog shows progress for
 * the whole run: writing fills the bar from 0 to 50 and verification from 50 to 100. Any exception
 * stops the sequence, and the caller turns it into an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Tools
{
    public class FirmwareHelper
    {
        /// <summary>
        /// Shared by every update call. UpdateFirmware hides it on success, and the catch blocks of
        /// the public methods hide it on failure.
        /// </summary>
        static WaitDialog waitDialog = new WaitDialog();

        /// <summary>
        /// The file prompt appears before the activity check, and the file dialog only opens for an
        /// active card.
        /// </summary>
        public static void UpdateFirmware(IFirmwareCard firmwareCard, string deviceIdPattern, string statusPattern)
        {
            MessageBox.Show("Please select firmware file!", "Select firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (firmwareCard.LineOptions.IsActive())
            {
                OpenFileDialog open = new OpenFileDialog()
                {
                    DefaultExt = "bit",
                    Filter = "bit-files|*.bit|all-files|*.*",
                    Title = "Update firmware"
                };
                if (open.ShowDialog() == DialogResult.OK)
                {
                    UpdateFirmwareFromFile(firmwareCard, open.FileName, deviceIdPattern, statusPattern);
                }
            }
            else
            {
                MessageBox.Show("Device not activ. Please activate the device in the basic setup.", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void UpdateFirmwareFromFile(IFirmwareCard firmwareCard, string fileName, string deviceIdPattern, string statusPattern)
        {
            if (MessageBox.Show("Start firmware update?" + Environment.NewLine + Environment.NewLine + "This can take several minutes. Please do not disconnect the hardware device during the update process! If the update fails, the hardware device is unusable and must be repaired.", "Update firmware", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    // The whole file is loaded into memory at once, because the write and verify
                    // passes index into the image directly.
                    FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    byte[] firmware = new byte[fs.Length];
                    fs.Read(firmware, 0, (int)fs.Length);
                    fs.Close();
                    UpdateFirmware(firmwareCard, firmwareCard.Logger, firmwareCard.Trace, firmware, deviceIdPattern, statusPattern);
                    MessageBox.Show("Firmware update finished. Please close the toolmonitor and reconnect the hardware.", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch
                {
                    // Hides the dialog that UpdateFirmware left open when it threw partway
                    // through.
                    waitDialog.Hide();
                    MessageBox.Show("Firmware update failed. Please don't disconnect the hardware and try the update again!", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public static void UpdateFirmwareFromBuffer(IFirmwareCard firmwareCard, byte[] firmware, string deviceIdPattern, string statusPattern)
        {
            if (MessageBox.Show("Start firmware update?" + Environment.NewLine + Environment.NewLine + "This can take several minutes. Please, do not disconnect the hardware device during the update process! If the update fails, the hardware device is unusable and must be repaired.", "Update firmware", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    UpdateFirmware(firmwareCard, firmwareCard.Logger, firmwareCard.Trace, firmware, deviceIdPattern, statusPattern);
                    MessageBox.Show("Firmware update finished. Please close the toolmonitor and reconnect the hardware.", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch
                {
                    waitDialog.Hide();
                    MessageBox.Show("Firmware update failed. Please, don't disconnect the hardware and try the update again!", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The order is fixed. The card is unlocked first, and device ID and status must match
        /// their patterns before any byte is written. Verification follows writing, and the lock
        /// command is sent only after verification passes. A failure at any step leaves the lock
        /// command unsent and passes the exception to the caller.
        /// </summary>
        private static void UpdateFirmware(IFirmwareCard firmwareCard, Logger.Logger logger, Trace trace, byte[] firmware, string deviceIdPattern, string statusPattern)
        {
            waitDialog.Show();
            Send(firmwareCard, "2F55", "Unlock", "2F");
            Send(firmwareCard, "209F000000", "Read device id", deviceIdPattern);
            Send(firmwareCard, "20D700", "Read status", statusPattern);
            WriteEEPROM(firmwareCard, logger, trace, firmware, statusPattern);
            VerifyEEPROM(firmwareCard, logger, trace, firmware);
            Send(firmwareCard, "2F00", "Lock", "2F");
            waitDialog.Hide();
            trace.LogMessage(logger, TraceLevel.Normal, "Update firmware successfully", true);
        }

        /// <summary>
        /// Sends one command and compares the first reply string with response position by
        /// position: an X accepts any character, and any other character must match exactly. For
        /// example "20XXXX" accepts "209412" but rejects "219412". Characters beyond the pattern
        /// are not checked, and a reply too short for a non-X position throws.
        /// </summary>
        private static string[] Send(IFirmwareCard firmwareCard, string command, string comment, string response)
        {
            string[] data = firmwareCard.Send(TraceLevel.Streaming, new string[] { command }, comment, true, response.Length, true, true, null);
            for (int i = 0; i < response.Length; i++)
            {
                if (response[i] != 'X')
                {
                    if (i >= data[0].Length)
                    {
                        throw new Exception(comment + " error. Invalid response length. Response: " + data[0]);
                    }
                    if (response[i] != data[0][i])
                    {
                        throw new Exception(comment + " error. Inavlid response: " + data[0]);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Reads 66 bytes starting at byte address within page. The command is the opcode, three
        /// address bytes, four dummy bytes and 66 filler bytes, and the reply bytes at the filler
        /// positions become the result.
        /// </summary>
        private static byte[] ReadEEPROMPage(IFirmwareCard firmwareCard, ulong address, ulong page)
        {
            byte[] dataBuffer = new byte[1 + 1 + 64];
            List<byte> command = new List<byte>()
                {
                    0xE8, //page read mode with ECC
                };
            // The page number takes 10 bits above a 9-bit byte address. Example: page 3, address
            // 132 gives (3<<9)|132 = 1668 = 0x000684; on a little-endian machine GetBytes yields
            // 84 06 00, so indices 2, 1, 0 send 00 06 84, most significant byte first.
            ulong cmdAddress = ((page & 0x3ff) << 9) | (address & 0x1ff);
            byte[] cmdAddressBytes = BitConverter.GetBytes(cmdAddress);
            command.Add(cmdAddressBytes[2]);
            command.Add(cmdAddressBytes[1]);
            command.Add(cmdAddressBytes[0]);
            command.AddRange(new byte[4]); //dummy
            command.AddRange(new byte[1 + 1 + 64]);
            EEPROMCommunication(firmwareCard, command.ToArray(), dataBuffer);
            return dataBuffer;
        }

        /// <summary>
        /// Sends a program command with the packed page address followed by the data bytes. flush
        /// chooses between the two opcodes, and WriteEEPROM sets it for the last chunk of a page or
        /// of the image.
        /// </summary>
        private static void WriteEEPROMPage(IFirmwareCard firmwareCard, ulong address, ulong page, IEnumerable<byte> data, bool flush)
        {
            List<byte> command = new List<byte>()
                {
                    (byte)(flush ? 0x82 : 0x84), //page program with internal data and ecc
                };
            ulong cmdAddress = ((page & 0x3ff) << 9) | (address & 0x1ff);
            byte[] cmdAddressBytes = BitConverter.GetBytes(cmdAddress);
            command.Add(cmdAddressBytes[2]);
            command.Add(cmdAddressBytes[1]);
            command.Add(cmdAddressBytes[0]);
            command.AddRange(data);
            EEPROMCommunication(firmwareCard, command.ToArray(), new byte[] { });
        }

        /// <summary>
        /// Hex-encodes the bytes in upper case, adds the "20" prefix and expects a reply that
        /// starts with "20". The X padding leaves the rest of the reply unchecked. A non-empty
        /// readBuffer is filled from the reply.
        /// </summary>
        private static void EEPROMCommunication(IFirmwareCard firmwareCard, IEnumerable<byte> data, byte[] readBuffer)
        {
            StringBuilder send = new StringBuilder();
            foreach (byte b in data)
            {
                send.Append(b.ToString("X2"));
            }
            string[] response = Send(firmwareCard, "20" + send, "Write data", "20".PadRight(send.Length + 2, 'X'));

            for (int i = 0; i < readBuffer.Length; i++)
            {
                // Offset 18 skips the two-character "20" plus the eight command bytes (opcode,
                // three address bytes, four dummy bytes) that ReadEEPROMPage sends before its
                // filler. Byte i therefore comes from characters 18+2i and 19+2i.
                readBuffer[i] = Convert.ToByte(response[0].Substring(18 + i * 2, 2), 16);
            }

        }

        /// <summary>
        /// Reads the EEPROM back in the same 66-byte steps that WriteEEPROM uses and compares it
        /// byte by byte. The first mismatch ends the loop and raises an exception, and bytes past
        /// the end of the image in the last chunk are not compared.
        /// </summary>
        private static void VerifyEEPROM(IFirmwareCard firmwareCard, Logger.Logger logger, Trace trace, IList<byte> firmware)
        {
            int firmwareByteCounter = 0;
            ulong pageCounter = 0;
            ulong subpageCounter = 0;
            waitDialog.InfoLabel.Text = "Verify firmware update ...";
            Application.DoEvents();

            bool stop = false;
            while (firmwareByteCounter < firmware.Count && !stop)
            {
                // Verify fills 50–100 % of the bar and writing fills 0–50 %. For a 26400-byte
                // image, 13200 bytes checked gives 13200*50/26400 + 50 = 75.
                waitDialog.ProgressBar.Value = firmwareByteCounter * 50 / firmware.Count + 50;
                Application.DoEvents();

                if (subpageCounter == 0)
                {
                    if (pageCounter % 10 == 0)
                    {
                        trace.LogMessage(logger, TraceLevel.Normal, "Verify EEPROM page " + pageCounter + " from " + firmware.Count / 264, false);
                    }
                }

                byte[] readData = ReadEEPROMPage(firmwareCard, subpageCounter, pageCounter);
                for (ulong i = 0; i < 66 && firmwareByteCounter < firmware.Count; i++)
                {
                    if (readData[i] != firmware[firmwareByteCounter++])
                    {
                        stop = true;
                        break;
                    }
                }

                // Four 66-byte chunks make one 264-byte page, at offsets 0, 66, 132 and 198; after
                // that the page number advances.
                subpageCounter += 66;
                if (subpageCounter >= 264)
                {
                    subpageCounter = 0;
                    pageCounter++;
                }

            }
            if (stop)
            {
                throw new Exception("EEPROM verify error");
            }
        }

        /// <summary>
        /// Writes the image in 66-byte chunks, four to each 264-byte page, and after every chunk
        /// polls until the status byte reads 0x94.
        /// </summary>
        private static void WriteEEPROM(IFirmwareCard firmwareCard, Logger.Logger logger, Trace trace, IList<byte> firmware, string statusPattern)
        {
            int firmwareBytesCounter = 0;
            ulong pageCounter = 0;
            ulong subpageCounter = 0;
            waitDialog.InfoLabel.Text = "Firmware update is running ...";
            Application.DoEvents();
            while (firmwareBytesCounter < firmware.Count)
            {
                waitDialog.ProgressBar.Value = firmwareBytesCounter * 50 / firmware.Count;
                Application.DoEvents();
                // The last chunk may be shorter than 66 bytes, but data is still 66 bytes long
                // with the unused tail left as zeros.
                int readFirmwareBytes = Math.Min(firmware.Count - firmwareBytesCounter, 66);
                byte[] data = new byte[66];
                int dataIndex = 0;
                bool flush = false;
                // Decided before copying: a chunk is final when no more than 66 bytes remain. With
                // a 300-byte image the chunk at offset 264 (36 bytes) is final; the one at 198 is
                // not, since 198+66 = 264 < 300.
                if (firmwareBytesCounter + 66 >= firmware.Count)
                {
                    flush = true;
                }
                int copyCount = 0;
                for (; copyCount < readFirmwareBytes; copyCount++)
                {
                    data[dataIndex++] = firmware[firmwareBytesCounter];
                    firmwareBytesCounter++;
                }
                int pollCounter = 0;
                if (subpageCounter == 0)
                {
                    if (pageCounter % 10 == 0)
                    {
                        trace.LogMessage(logger, TraceLevel.Normal, "Write EEPROM page " + pageCounter + " from " + firmware.Count / 264, true);
                    }
                }
                if (!flush)
                {
                    // Inside the image, the chunk at offset 198, the fourth of its page, is
                    // written with flush set.
                    WriteEEPROMPage(firmwareCard, subpageCounter, pageCounter, data, subpageCounter == 198);
                }
                else
                {
                    WriteEEPROMPage(firmwareCard, subpageCounter, pageCounter, data, true);
                }
                // At most 100 status reads, 1 ms apart. If the 100th read still differs,
                // pollCounter reaches 100 and the write counts as failed; a match on the first
                // read leaves pollCounter at 0.
                while (ReadEEPROMStatus(firmwareCard, statusPattern) != 0x94 && ++pollCounter < 100)
                {
                    System.Threading.Thread.Sleep(1);
                }
                if (pollCounter >= 100)
                {
                    throw new Exception("EEPROM write error");
                }

                subpageCounter += 66;

                if (subpageCounter >= 264)
                {
                    subpageCounter = 0;
                    pageCounter++;
                }
            }

        }

        /// <summary>
        /// Sends the same status command as UpdateFirmware but checks only the "20" prefix, and
        /// returns the byte in characters 4 and 5 of the reply.
        /// </summary>
        private static byte ReadEEPROMStatus(IFirmwareCard firmwareCard, string statusPattern)
        {
            var data = Send(firmwareCard, "20D700", "Read status", "20XXXX");
            return Convert.ToByte(data[0].Substring(4, 2), 16);
        }
    }
}
