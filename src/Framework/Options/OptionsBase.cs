/*
 * Turns a settings object into indented XML and back with XmlSerializer, and writes it either as
 * plain UTF-8 text or as an encrypted blob. Clone makes a copy by round-tripping through that XML.
 * Every file read goes through ReadFileText, which tells the two forms apart by their first bytes,
 * so one loader reads both. The encrypted form derives an AES key and an HMAC key from a fixed
 * program key and a random per-file salt. It checks the MAC before decrypting and throws
 * CryptographicException for truncated or altered files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Base of every settings tree that is saved as XML. XmlSerializer always works on the runtime
    /// type, so a derived settings class is written and read back with all of its own members.
    /// </summary>
    [Serializable]
    public class OptionsBase
    {
        /// <summary>
        /// Encrypted files start with these bytes; anything else is read as plain XML text.
        /// </summary>
        private static readonly byte[] EncryptedHeader = Encoding.ASCII.GetBytes("LXSETUP1");

        /// <summary>
        /// The callers pass no password, so encrypted setups use this program key. The user
        /// password of GeneralOptions is stored inside the encrypted XML.
        /// </summary>
        private const string SetupKey = "LORREVEX.Framework.Options.Setup";

        public string SaveToString()
        {
            var builder = new StringBuilder();
            // Entitize keeps "\r\n" in texts (scripts, usings) intact through a load.
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
            }
            return builder.ToString();
        }

        public static object LoadFromString(string content, Type type)
        {
            using (var reader = new StringReader(content))
            {
                // The caller passes the type to read and casts the returned object.
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public object Clone(Type type)
        {
            // Copies by writing this object to XML and reading it back as type, so members that
            // XmlSerializer does not write are not carried over.
            return LoadFromString(SaveToString(), type);
        }

        public void SaveToFile(string fileName, bool saveOnlyIfChanged = false)
        {
            string xml = SaveToString();
            // ReadFileText decrypts an encrypted file first, so the comparison is on XML text in
            // either case. An unchanged file is not rewritten and keeps its timestamp.
            if (saveOnlyIfChanged && File.Exists(fileName) && ReadFileText(fileName) == xml)
            {
                return;
            }
            // Written as UTF-8 without a byte order mark; ReadFileText still accepts a mark if one
            // is present.
            File.WriteAllText(fileName, xml, new UTF8Encoding(false));
        }

        public void SaveToFileEncrypted(string fileName, bool saveOnlyIfChanged = false)
        {
            string xml = SaveToString();
            // Compares plaintext because each encryption uses a new salt and IV. A byte comparison
            // would never match, and the file would be rewritten on every save.
            if (saveOnlyIfChanged && File.Exists(fileName) && ReadFileText(fileName) == xml)
            {
                return;
            }
            File.WriteAllBytes(fileName, Encrypt(xml, SetupKey));
        }

        /// <summary>
        /// Reads a setup file that is either encrypted by SaveToFileEncrypted or plain XML.
        /// </summary>
        public static object LoadFromEncryptetFile(string fileName, Type type)
        {
            return LoadFromString(ReadFileText(fileName), type);
        }

        private static string ReadFileText(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            // Data shorter than the header, or starting with other bytes, is read as text.
            if (StartsWithHeader(data))
            {
                return Decrypt(data, SetupKey, fileName);
            }
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        private static bool StartsWithHeader(byte[] data)
        {
            if (data.Length < EncryptedHeader.Length)
            {
                return false;
            }
            for (int i = 0; i < EncryptedHeader.Length; i++)
            {
                if (data[i] != EncryptedHeader[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Layout: header, 16 bytes salt, 16 bytes IV, AES-256-CBC cipher text, 32 bytes
        /// HMAC-SHA256 over salt, IV and cipher text. Both keys come from the password and salt.
        /// </summary>
        private static byte[] Encrypt(string text, string password)
        {
            // A new random salt per save gives every file its own pair of keys.
            byte[] salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = aesKey;
                // A fresh IV per save, together with the salt, makes two saves of the same XML
                // differ byte for byte.
                aes.GenerateIV();
                output.Write(EncryptedHeader, 0, EncryptedHeader.Length);
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                byte[] plain = Encoding.UTF8.GetBytes(text);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // Aes.Create defaults to CBC with PKCS7 padding, which rounds the length up to
                    // the next 16 bytes. For example, 20 bytes of XML become 32 and 32 become 48.
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                }
                using (var hmac = new HMACSHA256(macKey))
                {
                    byte[] body = output.ToArray();
                    // The MAC covers everything after the header (salt, IV and cipher text), so a
                    // change to any of them fails the check in Decrypt.
                    byte[] mac = hmac.ComputeHash(body, EncryptedHeader.Length, body.Length - EncryptedHeader.Length);
                    output.Write(mac, 0, mac.Length);
                }
                return output.ToArray();
            }
        }

        private static string Decrypt(byte[] data, string password, string fileName)
        {
            int start = EncryptedHeader.Length;
            // The cipher text is whatever remains after the 8 header bytes, salt, IV and MAC. For
            // example, a 104 byte file gives 104 - 8 - 16 - 16 - 32 = 32. The length must be
            // positive and a multiple of the 16 byte AES block.
            int cipherLength = data.Length - start - 16 - 16 - 32;
            if (cipherLength <= 0 || cipherLength % 16 != 0)
            {
                throw new CryptographicException("The encrypted setup file is damaged: " + fileName);
            }
            byte[] salt = new byte[16];
            byte[] iv = new byte[16];
            Buffer.BlockCopy(data, start, salt, 0, 16);
            Buffer.BlockCopy(data, start + 16, iv, 0, 16);
            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);
            using (var hmac = new HMACSHA256(macKey))
            {
                byte[] mac = hmac.ComputeHash(data, start, data.Length - start - 32);
                // XORs each byte pair and ORs the results, so the loop runs all 32 steps wherever
                // the first difference lies.
                int diff = 0;
                for (int i = 0; i < 32; i++)
                {
                    diff |= mac[i] ^ data[data.Length - 32 + i];
                }
                // The MAC is checked before decryption, so altered data never reaches the cipher.
                if (diff != 0)
                {
                    throw new CryptographicException("The encrypted setup file is damaged or was encrypted with another password: " + fileName);
                }
            }
            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, start + 32, cipherLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            // Uses 10000 PBKDF2 iterations. The first 32 bytes drawn become the AES-256 key and
            // the next 32 the HMAC key, so the two keys differ.
            using (var derive = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                aesKey = derive.GetBytes(32);
                macKey = derive.GetBytes(32);
            }
        }
    }
}
