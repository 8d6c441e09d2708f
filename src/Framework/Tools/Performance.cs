/*
 * Decides whether this machine holds a valid license file for an application. On the first Check
 * call it gathers 17-character disk serials and network MAC addresses. For each id it derives a
 * 16-character code (MD5 folded to 8 bytes, a CRC appended, then base32). It then looks for an
 * INI-style file named from the application name and that code, first in the executing assembly's
 * folder and then under the bare file name. A file passes when its CODE entry equals the
 * application name and its KEY entry equals a second code derived from the id's code and the name.
 */
namespace LORREVEX.Framework.Tools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;

    public class Performance
    {
        /// <summary>
        /// Thirty-two symbols, one for each 5-bit value ToBase32 emits; changing any symbol or its
        /// position changes every derived code and key, so existing license files would stop
        /// matching.
        /// </summary>
        private const string Alphabet = "012345689ABCDEFGHJKLMNPRSTUVWXYZ";
        /// <summary>
        /// Filled once by the first Check call and reused afterwards; CheckLicenseFiles iterates
        /// it, so it must be filled before that method runs.
        /// </summary>
        private static List<string> hardwareIds;
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFilename);

        /// <summary>
        /// Returns true as soon as any hardware id has a matching license file in the assembly
        /// folder; only if none does is the bare-file-name lookup tried.
        /// </summary>
        public static bool Check(string applicationName)
        {
            if (hardwareIds == null)
            {
                hardwareIds = new List<string>();
                hardwareIds.AddRange(ReadHardwareIds("Win32_DiskDrive", "SerialNumber"));
                hardwareIds.AddRange(ReadHardwareIds("Win32_NetworkAdapter", "MacAddress"));
            }
            // The trailing backslash is needed because CheckLicenseFiles joins directory and file
            // name by plain concatenation.
            string applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
            if (CheckLicenseFiles(applicationName, applicationDirectory))
            {
                return true;
            }
            // An empty directory leaves a bare file name, which GetPrivateProfileString looks up
            // in the Windows directory.
            return CheckLicenseFiles(applicationName, string.Empty);
        }

        /// <summary>
        /// Collects the property from every instance of the WMI class and keeps only 17-character
        /// values, e.g. MAC "00:1A:2B:3C:4D:5E" becomes "00-1A-2B-3C-4D-5E"; values of any other
        /// length are dropped.
        /// </summary>
        private static List<string> ReadHardwareIds(string className, string propertyName)
        {
            List<string> ids = new List<string>();
            ManagementClass managementClass = new ManagementClass(className);
            foreach (ManagementObject instance in managementClass.GetInstances())
            {
                if (instance != null)
                {
                    object value = instance[propertyName];
                    if (value != null)
                    {
                        string id = value.ToString();
                        if ((id != string.Empty) && (id.Length == 0x11))
                        {
                            ids.Add(id.Replace(":", "-"));
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// For name "App" and code "ABCD-EFGH-JKLM-NPRS" with an empty directory, the file read is
        /// "App_ABCD-EFGH-JKLM-NPRS_1.MLK"; a failing id moves on to the next one.
        /// </summary>
        private static bool CheckLicenseFiles(string applicationName, string directory)
        {
            foreach (string id in hardwareIds)
            {
                string code = Encode(Encoding.Default.GetBytes(id));
                string fileName = string.Format("{0}{1}_{2}_{3}.MLK", new object[] { directory, applicationName, FormatGroups(code), 1 });
                string storedCode = ReadSetting("CODE", fileName);
                string storedKey = ReadSetting("KEY", fileName);
                // A missing file or entry reads as the empty default, so such ids fail this test
                // for any non-empty application name.
                if (storedCode == applicationName)
                {
                    string plainCode = string.Empty;
                    // Upper-cases the code and keeps only 0–9 and A–Z; the result is hashed as
                    // "code:name:1" to form the expected key.
                    string upperCode = code.ToUpper();
                    for (int i = 0; i < upperCode.Length; i++)
                    {
                        char ch = upperCode[i];
                        if (((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'Z')))
                        {
                            plainCode = plainCode + ch.ToString();
                        }
                    }
                    string key = Encode(Encoding.Default.GetBytes(string.Format("{0}:{1}:{2}", plainCode, applicationName, 1)));
                    // The stored KEY must equal the dashed, upper-case form exactly.
                    if (FormatGroups(key) == storedKey)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads from the LORREVEXLicenser section; values longer than the 256-character buffer
        /// allows are cut off.
        /// </summary>
        private static string ReadSetting(string keyName, string fileName)
        {
            StringBuilder returnedString = new StringBuilder(0x100);
            GetPrivateProfileString("LORREVEXLicenser", keyName, "", returnedString, (uint)returnedString.Capacity, fileName);
            return returnedString.ToString();
        }

        /// <summary>
        /// Inserts from the right so earlier positions stay valid: "ABCDEFGHJKLMNPRS" becomes
        /// "ABCD-EFGH-JKLM-NPRS". The input needs at least 12 characters, which Encode's
        /// 16-character output meets.
        /// </summary>
        private static string FormatGroups(string code)
        {
            return code.Insert(12, "-").Insert(8, "-").Insert(4, "-").ToUpper();
        }

        /// <summary>
        /// Folds the 16-byte MD5 into 8 bytes by XORing bytes 0–3 with 8–11 and 4–7 with 12–15. It
        /// appends the 2-byte CRC of those 8 bytes and base32-encodes the resulting 10 bytes (80
        /// bits) into exactly 16 characters.
        /// </summary>
        private static string Encode(byte[] data)
        {
            byte[] hash;
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                hash = md5.ComputeHash(data);
            }
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(BitConverter.ToInt32(hash, 0) ^ BitConverter.ToInt32(hash, 8)));
            bytes.AddRange(BitConverter.GetBytes(BitConverter.ToInt32(hash, 4) ^ BitConverter.ToInt32(hash, 12)));
            bytes.AddRange(BitConverter.GetBytes(ComputeCrc(bytes.ToArray())));
            return ToBase32(bytes.ToArray());
        }

        /// <summary>
        /// Table-driven CRC-16 with polynomial 0x1021, initial value 0xFFFF and no final XOR; the
        /// 256-entry table is rebuilt on every call.
        /// </summary>
        private static ushort ComputeCrc(byte[] data)
        {
            ushort[] table = new ushort[0x100];
            for (int i = 0; i < table.Length; i++)
            {
                ushort crc = 0;
                ushort value = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((crc ^ value) & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                    value = (ushort)(value << 1);
                }
                table[i] = crc;
            }
            ushort result = 0xffff;
            for (int i = 0; i < data.Length; i++)
            {
                // The table index combines the current high byte with the next input byte; the
                // ushort cast drops bits shifted above 16.
                result = (ushort)((result << 8) ^ table[(result >> 8) ^ (0xff & data[i])]);
            }
            return result;
        }

        /// <summary>
        /// Emits 5 bits per character, low bits first; bitOffset counts bits of the current byte
        /// already used and carry holds the previous byte's leftover high bits. Every 5 input bytes
        /// yield 8 characters, so 10 bytes give 16.
        /// </summary>
        private static string ToBase32(byte[] data)
        {
            List<char> chars = new List<char>();
            int bitOffset = 0;
            int carry = 0;
            for (int i = 0; i < data.Length; i++)
            {
                chars.Add((bitOffset == 0) ? Alphabet[data[i] & 0x1f] : Alphabet[(carry | (data[i] << (8 - bitOffset))) & 0x1f]);
                bitOffset = (bitOffset + 5) & 7;
                if (bitOffset <= 3)
                {
                    chars.Add(Alphabet[(data[i] >> bitOffset) & 0x1f]);
                    bitOffset = (bitOffset + 5) & 7;
                }
                carry = (data[i] >> bitOffset) & 0x1f;
            }
            // Only a leftover partial group adds a character; inputs whose length is a multiple of
            // 5 end with offset 0.
            if (bitOffset != 0)
            {
                chars.Add(Alphabet[carry & 0x1f]);
            }
            return new string(chars.ToArray());
        }
    }
}
