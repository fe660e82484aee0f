/*
 * Stores and reads a program licence kept as a DES-encrypted, XML-serialized License object in a
 * file under the user data folder. Load, IsValid and Decrypt decrypt with the same key and
 * deserialize; EncryptAndSave reverses that to write a License back. Load also handles a licence
 * with no number: it assigns one, sets an update date and saves it. It also rejects numbers on a
 * fixed block list. The two Save overloads replace the stored file with bytes that are already
 * encrypted.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Services
{
    public sealed class LicenseManager
    {
        /// <summary>
        /// Appended straight to Folders.UserDataPath without Path.Combine, so that path must end
        /// with a directory separator.
        /// </summary>
        private readonly string _dataFile = "license.dat";

        /// <summary>
        /// Same decrypt-and-deserialize steps as Load, applied to an in-memory buffer, with no file
        /// access and no number or block-list checks.
        /// </summary>
        public License Decrypt(byte[] data)
        {
            byte[] keys = GetSecurityKey();

            using (MemoryStream ms = new MemoryStream(data))
            {
                var desc = new System.Security.Cryptography.DESCryptoServiceProvider()
                {
                    Key = keys,
                    IV = keys
                };

                using (var crypto = new System.Security.Cryptography.CryptoStream(ms, desc.CreateDecryptor(),
                                         System.Security.Cryptography.CryptoStreamMode.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(License));
                    return serializer.Deserialize(crypto) as License;
                }
            }
        }

        public License Load()
        {
            string licensePath = Folders.UserDataPath + _dataFile;

            if (!System.IO.File.Exists(licensePath))
                throw new Exception("Brak pliku licencji programu");

            License license = null;
            try
            {
                // ReadWrite with FileShare.None makes the open fail while another handle holds the
                // file; that failure is wrapped below like a decryption or XML error.
                using (FileStream fs = new FileStream(licensePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    byte[] keys = GetSecurityKey();

                    var desc = new System.Security.Cryptography.DESCryptoServiceProvider()
                                   {
                                       Key = keys,
                                       IV = keys
                                   };

                    using (var crypto = new System.Security.Cryptography.CryptoStream(fs, desc.CreateDecryptor(),
                             System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(License));
                        license = serializer.Deserialize(crypto) as License;
                    }
                }
            } catch (Exception ex)
            {
                throw new Exception("Nieporawny plik licencji programu", ex);
            }

            // An empty number gets a new upper-case GUID and an update date 30 days from today,
            // then is saved; the file is closed by now, so EncryptAndSave can open it. A non-empty
            // number must parse as a GUID, otherwise a FormatException escapes unwrapped.
            if (string.IsNullOrEmpty(license.LicenseNo))
            {
                license.LicenseNo = Guid.NewGuid().ToString().ToUpper();
                license.UpdatesTo = DateTime.Today.AddDays(30);
                EncryptAndSave(license);
            }
            else if (BlackList.Contains(new Guid(license.LicenseNo)))
                throw new Exception("Nieważny plik licencji programu");

            return license;
        }

        /// <summary>
        /// Runs Load's decryption on any path and returns true only when it deserializes with a
        /// non-empty number; every exception gives false, and the block list is not consulted.
        /// </summary>
        public bool IsValid(string file)
        {
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    byte[] keys = GetSecurityKey();

                    var desc = new System.Security.Cryptography.DESCryptoServiceProvider()
                    {
                        Key = keys,
                        IV = keys
                    };

                    using (var crypto = new System.Security.Cryptography.CryptoStream(fs, desc.CreateDecryptor(),
                             System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof (License));
                        var license = serializer.Deserialize(crypto) as License;
                        return !string.IsNullOrEmpty(license.LicenseNo);
                    }
                }
            } catch (Exception)
            {
            }

            return false;
        }

        public void EncryptAndSave(License license)
        {
            // Uses the runtime type of the argument rather than typeof(License).
            XmlSerializer x = new XmlSerializer(license.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                x.Serialize(stream, license);
                byte[] buffer = stream.GetBuffer();

                // FileMode.Open requires the licence file to exist already; it throws if missing.
                using (FileStream fs = new FileStream(Folders.UserDataPath + _dataFile, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    byte[] keys = GetSecurityKey();

                    var desc = new System.Security.Cryptography.DESCryptoServiceProvider()
                    {
                        Key = keys,
                        IV = keys
                    };

                    // Disposing the CryptoStream writes the final padded block, and the nested
                    // usings do this before the FileStream closes.
                    using (var crypto = new System.Security.Cryptography.CryptoStream(fs, desc.CreateEncryptor(),
                             System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        crypto.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        public void Save(string file)
        {
            // Overwrites the stored licence with a raw copy and does no check; IsValid can be
            // called on the source first.
            File.Copy(file, Folders.UserDataPath + _dataFile, true);
        }

        public void Save(byte[] buffer)
        {
            // Truncate needs an existing file and empties it; the bytes are written unchanged, so
            // they must already be in the encrypted form Load reads.
            using (FileStream fs = new FileStream(Folders.UserDataPath + _dataFile, FileMode.Truncate, FileAccess.Write, FileShare.None))
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        #region Helpers

        /// <summary>
        /// Every method uses this one 8-byte array as both DES key and IV, so changing it makes
        /// existing files unreadable.
        /// </summary>
        private byte[] GetSecurityKey()
        {
            return new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        }

        #endregion

        /// <summary>
        /// Builds a new array on each access; Load compares the parsed licence number against it.
        /// </summary>
        private Guid[] BlackList
        {
            get
            {
                return new Guid[]
                           {
                               new Guid("B37FDD1C-0579-45A7-8F0E-1B347709E887")
                           };
            }
        }
    }
}
