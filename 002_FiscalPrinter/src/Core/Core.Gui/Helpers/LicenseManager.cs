/*
 * Reads, checks and stores the program license, an XML-serialized License encrypted with DES in
 * license.dat under the user data folder. Load decrypts that file and stamps a number on a license
 * that has none. IsValid test-decrypts any candidate file, and CheckLicense installs a valid
 * candidate before loading. All encryption and decryption use the fixed value from GetSecurityKey
 * as both key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Gui;

namespace Ellenia.Core.Gui.Helpers
{
    public sealed class LicenseManager
    {
        private readonly string _dataFile = "license.dat";

        /// <summary>
        /// Decrypts an in-memory license image in the same format Load reads from disk; errors from
        /// bad data reach the caller.
        /// </summary>
        public License Decrypt(byte[] data)
        {
            var key = GetSecurityKey();
            using (var ms = new MemoryStream(data))
            {
                var cryptic = new DESCryptoServiceProvider { Key = key, IV = key };
                ICryptoTransform decryptor = cryptic.CreateDecryptor();

                using (var sour2 = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    var xmlser2 = new XmlSerializer(typeof(License));
                    return xmlser2.Deserialize(sour2) as License;
                }
            }
        }

        /// <summary>
        /// Throws when the file is missing or cannot be decrypted or deserialized, with the cause
        /// kept as the inner exception. The path is a plain concatenation, so UserDataPath must end
        /// with a separator.
        /// </summary>
        public License Load()
        {
            string filename = Folders.UserDataPath + _dataFile;
            if (!File.Exists(filename))
            {
                throw new Exception("Brak pliku licencji programu");
            }
            License license = null;
            try
            {
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    var key = GetSecurityKey();
                    var cryptic = new DESCryptoServiceProvider { Key = key, IV = key };
                    ICryptoTransform decryptor = cryptic.CreateDecryptor();

                    using (var sour2 = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))
                    {
                        var xmlser2 = new XmlSerializer(typeof(License));
                        license = xmlser2.Deserialize(sour2) as License;
                    }
                }
            }
            catch (Exception ee)
            {
                throw new Exception($"Nieporawny plik licencji programu", ee);
            }
            // A license with an empty number gets a new upper-case GUID and updates until today
            // plus 30 days. It is then written back encrypted, so the next Load finds the number.
            if (string.IsNullOrEmpty(license.LicenseNo))
            {
                license.LicenseNo = Guid.NewGuid().ToString().ToUpper();
                license.UpdatesTo = DateTime.Today.AddDays(30);
                EncryptAndSave(license);
            }
            return license;
        }

        /// <summary>
        /// True only when the file decrypts with the fixed key and carries a non-empty license
        /// number; any exception, including a missing file, yields false.
        /// </summary>
        public bool IsValid(string file)
        {
            try
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    var key = GetSecurityKey();
                    var cryptic = new DESCryptoServiceProvider { Key = key, IV = key };
                    ICryptoTransform decryptor = cryptic.CreateDecryptor();

                    using (var sour2 = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))
                    {
                        var xmlser2 = new XmlSerializer(typeof(License));
                        var license = xmlser2.Deserialize(sour2) as License;
                        return !string.IsNullOrEmpty(license.LicenseNo);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void EncryptAndSave(License license)
        {
            var buff2 = new XmlSerializer(license.GetType());
            using (var ms2 = new MemoryStream())
            {
                buff2.Serialize(ms2, license);
                byte[] data2 = ms2.GetBuffer();

                // FileMode.Open requires license.dat to exist already, so this only rewrites an
                // installed license.
                using (var fs = new FileStream(Folders.UserDataPath + _dataFile, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    var encks = GetSecurityKey();
                    var eccr = new DESCryptoServiceProvider { Key = encks, IV = encks };
                    ICryptoTransform encrypto = eccr.CreateEncryptor();

                    using (var dest = new CryptoStream(fs, encrypto, CryptoStreamMode.Write))
                    {
                        dest.Write(data2, 0, data2.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a candidate over license.dat without checking it, which is why CheckLicense calls
        /// IsValid first.
        /// </summary>
        public void Save(string file)
        {
            File.Copy(file, Folders.UserDataPath + _dataFile, true);
        }

        /// <summary>
        /// DES needs exactly eight bytes; callers use this array as both key and IV.
        /// </summary>
        private byte[] GetSecurityKey()
        {
            return new byte[]
            {
                0x11,
                0x22,
                0x33,
                0x44,
                0x55,
                0x66,
                0x77,
                0x88
            };
        }

        /// <summary>
        /// Never throws. A valid candidate replaces the installed file, then the installed license
        /// is loaded; on failure a placeholder with a random number is returned, with the error
        /// message in Address.
        /// </summary>
        public License CheckLicense(string licensefile)
        {
            try
            {
                var licman = new LicenseManager();
                if (!string.IsNullOrEmpty(licensefile) && licman.IsValid(licensefile))
                {
                    licman.Save(licensefile);
                }
                return licman.Load();
            }
            catch (Exception ee)
            {
                return new License { LicenseNo = Guid.NewGuid().ToString().ToUpper(), Address = ee.Message };
            }
        }

        /// <summary>
        /// Writes the bytes verbatim, creating or truncating license.dat; the buffer must already
        /// be in the encrypted form Load expects.
        /// </summary>
        public void Save(byte[] buffer)
        {
            using (var fs = new FileStream(Folders.UserDataPath + _dataFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }
    }
}
