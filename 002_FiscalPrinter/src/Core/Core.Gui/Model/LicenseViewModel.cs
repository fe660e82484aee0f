/*
 * Shows the current licence in a dialog that has only a close button, and lets the user order a
 * licence or load a licence file. The constructor gets the current licence from LicenseManager and
 * exposes it as Item, with a shortened number in LicenseNo. Loading a file follows a fixed order:
 * read the bytes, decrypt them and pass the result to the licenseLoading callback, save the raw
 * bytes, check the licence again, refresh the view, then call licenseLoaded. Either callback may
 * be null.
 */
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View;
using Ellenia.Core.Services.Model;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Ellenia.Core.Gui.Model
{
    public class LicenseViewModel : DialogModel<License>
    {
        #region Fields

        /// <summary>
        /// Called with the decrypted licence before anything is saved, so an exception thrown here
        /// stops the load before the file is written.
        /// </summary>
        private Action<License> _licenseLoading;
        /// <summary>
        /// Called only after the new licence has been saved and checked again.
        /// </summary>
        private Action<License> _licenseLoaded;

        private string _licenseNo;

        #endregion

        #region Constructors

        public LicenseViewModel(Action<License> licenseLoading, Action<License> licenseLoaded)
            : base(new LicenseView())
        {
            // The save button is hidden; the relabelled cancel button is the only way to close the
            // dialog.
            this.SaveVisible = false;
            this.CancelText = "Zamknij";

            OrderByWebCommand = new DelegateCommand(OnOrderByWeb);
            OrderByEmailCommand = new DelegateCommand(OnOrderByEmail);
            LoadLicenseCommand = new DelegateCommand(OnLoadLicense);

            _licenseLoading = licenseLoading;
            _licenseLoaded = licenseLoaded;

            Item = new LicenseManager().CheckLicense(null);
            // Shows only the first eight characters of the licence number; Substring needs the
            // number to have at least eight.
            LicenseNo = Item.LicenseNo.Substring(0, 8);
        }

        #endregion

        #region Properties

        public string LicenseNo
        {
            get { return _licenseNo; }
            set { SetProperty(ref _licenseNo, value, () => LicenseNo); }
        }

        #endregion

        #region Commands

        public DelegateCommand OrderByWebCommand { get; set; }
        private void OnOrderByWeb()
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // The ordering page address comes from the Comments field of the entry assembly's
            // version info, with a fixed page name added.
            Process.Start(fileVersion.Comments + "/zamowienie.html");
        }

        public DelegateCommand OrderByEmailCommand { get; set; }
        private void OnOrderByEmail()
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // The mail subject is built from the product name in the entry assembly's version
            // info.
            Process.Start("mailto:orders@vendor.example?subject=" + fileVersion.ProductName + "-zamówienie");
        }

        public DelegateCommand LoadLicenseCommand { get; set; }
        private void OnLoadLicense()
        {
            var dialog = new OpenFileDialog
            {
                DefaultExt = ".dat",
                Filter = "Pliki licencji|*.dat;*.ellenia"
            };

            // ShowDialog returns bool?; only an explicit true continues, so cancelling or closing
            // the dialog does nothing.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var licenseManager = new LicenseManager();
                    var data = File.ReadAllBytes(dialog.FileName);

                    // Decrypt runs before Save, so a file that fails to decrypt is never stored.
                    _licenseLoading?.Invoke(licenseManager.Decrypt(data));

                    // The raw bytes as read from the file are saved, not the decrypted licence.
                    licenseManager.Save(data);

                    // Checking again means Item reflects the licence as stored, not the decrypted
                    // object passed to the callback.
                    Item = licenseManager.CheckLicense(null);
                    LicenseNo = Item.LicenseNo.Substring(0, 8);

                    MessageBox.ShowMessage("Poprawnie wczytano plik licencji", false);

                    _licenseLoaded?.Invoke(Item);
                }
                catch (LicenceException ex)
                {
                    // LicenceException carries both a message and details, which are shown as a
                    // message box. Any other failure goes to the generic error box below.
                    MessageBox.ShowMessage(ex.Message, ex.Details, true, null);
                }
                catch (Exception ex)
                {
                    MessageBox.ShowError("Błąd podczas wczytywania pliku licencji", ex);
                }
            }
        }

        #endregion
    }
}
