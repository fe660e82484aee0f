using System;
using System.IO.Ports;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Reprezentacja ustawień podstawowych biblioteki Core
    /// </summary>
    [Serializable]
    public class CoreSettings
    {
        #region properties

        /// <summary>
        /// Pobiera lub ustawia metodę autoryzacji wyświetlania danych personalnych.
        /// </summary>
        public int PersonalDataAuthorizationMethod { get; set; }

        /// <summary>
        /// Pobiera lub ustawia indywidualny opis dodatkowych pół klienta i przedmiotu do umowy.
        /// </summary>
        public string[] CustomizedDescriptions { get; set; }

        /// <summary>
        /// Pobiera lub ustawia prefix adresu.
        /// </summary>
        public string AddressPrefix { get; set; }

        /// <summary>
        /// Pobiera lub ustawia dodatkową opcję umowy. Ukrycie pola Źródło pochodzenia przychodu.
        /// </summary>
        public bool HideSourceOfIncome { get; set; }

        /// <summary>
        /// Pobiera lub ustawia czy kasa fiskalna jest podłączona lub nie.
        /// </summary>
        public bool FiscalPrinter { get; set; }

        /// <summary>
        /// Pobiera lub ustawia do którego COM jest podłączona kasa fiskalna.
        /// </summary>
        public int FiscalPrinterCOM { get; set; }

        /// <summary>
        /// Pobiera lub ustawia symbol portu COM, do którego jest podłączona kasa fiskalna.
        /// </summary>
        public string FiscalPrinterCOMName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości protokołu DASZ.
        /// </summary>
        public FiscalPrinterProtocol FiscalPrinterProtocol { get; set; }

        /// <summary>
        /// Pobiera lub ustawia prędkość komunikacji z kasą fiskalną.
        /// </summary>
        public int FiscalPrinterBaudRate { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości protokołu DASZ.
        /// </summary>
        public string FiscalPrinterTechnicalZeroSymbol { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości komunikacji kasy.
        /// </summary>
        public int FiscalPrinterDataBits { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości komunikacji kasy.
        /// </summary>
        public StopBits FiscalPrinterStopBits { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości komunikacji kasy.
        /// </summary>
        public Parity FiscalPrinterParity { get; set; }

        /// <summary>
        /// Pobiera lub ustawia właściwości komunikacji kasy.
        /// </summary>
        public Handshake FiscalPrinterHandshake { get; set; }

        /// <summary>
        /// Pobiera lub ustawia opcję drukowaniu logowania w kasie fiskalnej
        /// </summary>
        public bool FiscalPrinterLoginPrint { get; set; }

        /// <summary>
        /// Pobiera lub ustawia co zrobić, gdy w kasie kończy się papier.
        /// </summary>
        public int FiscalPrinterSavePtuMethod { get; set; }

        /// <summary>
        /// Pobiera lub ustawia do którego COM jest podłączony czytnik kodów kreskowych.
        /// </summary>
        public int BarCodeCOM { get; set; }

        /// <summary>
        /// Pobiera lub ustawia port COM, do którego jest podłączony czytnik kodów kreskowych.
        /// </summary>
        public string BarCodeCOMName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia czy robić backup automatyczny przy wyjściu z programu.
        /// </summary>
        public bool AutoBackups { get; set; }

        /// <summary>
        /// Pobiera lub ustawia czy sprawdzać w sieci dostępność nowej wersji.
        /// </summary>
        public bool GetUpdates { get; set; }
        
        /// <summary>
        /// Pobiera lub ustawia nazwę ostatnio używanego schematu UI.
        /// </summary>
        public string ColorScheme { get; set; }

        /// <summary>
        /// Pobiera lub ustawia publiczny atrybut okreslający czy okno wydruku pojawia się automatycznie po wpisaniu umowy.
        /// </summary>
        public bool AutoPrinting { get; set; }

        /// <summary>
        /// Pobiera lub ustawia czy pytać przy wyjściu z programu.
        /// </summary>
        public bool QuestionBeforeExit { get; set; }
        
        /// <summary>
        /// Pobiera lub ustawia informację który użytkownik ostatnio zalogował się do systemu.
        /// </summary>
        public string LastLoggedUser { get; set; }

        /// <summary>
        /// Czy zapamiętać nazwę ostatniego użytkownika systemu.
        /// </summary>
        public bool RememberLastLoggedUser { get; set; }
        
        /// <summary>
        /// Pobiera lub ustawia informację o okresie po którym w przypadku braku aktywności w systemie
        /// użytkownik jest automatycznie wylogowywany.
        /// </summary>
        public int AutoLoggoutTime { get; set; }
        
        /// <summary>
        /// Pobiera lub ustawia informację o tym, czy w widoku rejestru pokazuje się tabela i szczegóły, czy tylko tabela.
        /// </summary>
        public bool RegistryShowDetails { get; set; }

        /// <summary>
        /// Pobiera lub ustawia informację o ostatnio oglądanym changelogu.
        /// </summary>
        public string LastViewedChangelog { get; set; }

        /// <summary>
        /// Pobiera lub ustawia wielkość liter.
        /// </summary>
        public CharacterCasing CharacterCasing { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę pliku wykonywalnego edytora schemtaów.
        /// </summary>
        public string EditorProgram { get; set; }

        /// <summary>
        /// Pobiera lub ustawia parametry uruchamiania edytora schematów.
        /// </summary>
        public string EditorProgramArgs { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę drukarki do etykiet używanej przez edytor schematów.
        /// </summary>
        public string EditorLabelPrinter { get; set; }

        #endregion

        /// <summary>
        /// Renaming any property of CoreSettings changes the name of its compiler-generated backing
        /// field. Binary serialization of this [Serializable] class stores that name, so settings
        /// serialized before the rename would no longer restore that value.
        /// </summary>
        public class CoreIdentifiers
        {
            #region Active Setting
            /// <summary>
            /// Publiczny atrybut tłumaczący ID na zmienną w bazie. Czy dane personalne wyświetlane bez autoryzacji SELECT, KEYVALUE.LP2 = 9 AND KEYVALUE.LP3 = 3
            /// </summary>
            public const int PersonalDataAuthorizationMethod = 3;

            /// <summary>
            /// Definiuje publicznie atrybut individual fields określający indywidualny opis dodatkowych pól klienta i przedmiotu do umowy. SELECT, KEYVALUE.LP2 = 1 AND KEYVALUE.LP3 = 17
            /// </summary>
            public const int CustomizedDescription = 17;

            /// <summary>
            /// Pobiera ostatnio dodany prefiks adresu
            /// </summary>
            public const int AddressPrefix = 23;

            /// <summary>
            /// Definiuje publiczny atrybut określający czy w umowie w zakładce dodatkowe jest wyłączone pole Źródło pochodzenia przychodu.
            /// </summary>
            public const int HideSourceOfIncome = 24;


            /// <summary>
            /// Pobiera lub ustawia czy robić backup automatyczny przy wyjściu z programu - w bazie wartość 0 lub 1.
            /// </summary>
            public const int AutoBackups = 201;

            /// <summary>
            /// Pobiera lub ustawia czy sprawdzać w sieci dostępność nowej wersji - w bazie wartość 0 lub 1.
            /// </summary>
            public const int GetUpdates = 202;

            /// <summary>
            /// Pobiera lub ustawia identyfikator aktualnie wybranego schematu kolorystycznego.
            /// </summary>
            public const int ColorTheme = 203;

            /// <summary>
            /// Pobiera lub ustawia czy okno wydruku pojawia się automatycznie po wpisaniu umowy.
            /// </summary>
            public const int AutoPrinting = 204;

            /// <summary>
            /// Pobiera lub ustawia informację który użytkownik ostatnio zalogował się do systemu.
            /// </summary>
            public const int LastLoggedUser = 205;

            /// <summary>
            /// Czy zapamiętać nazwę ostatniego użytkownika systemu.
            /// </summary>
            public const int RememberLastLoggedUser = 207;

            /// <summary>
            /// Pobiera lub ustawia informację o okresie po którym w przypadku braku aktywności w systemie użytkownik jest
            /// automatycznie wylogowywany.
            /// </summary>
            public const int AutoLoggoutTime = 217;

            /// <summary>
            /// Pobiera lub ustawia czy pytać przy wyjściu z programu - w bazie wartość 0 lub 1.
            /// </summary>
            public const int QuestionBeforeExit = 206;

            /// <summary>
            /// Pobiera lub ustawia informację o tym, czy w widoku rejestru pokazuje się tabela i szczegóły, czy tylko tabela.
            /// </summary>
            public const int RegistryShowDetails = 208;

            /// <summary>
            /// Pobiera lub ustawia informację o ostatnio oglądanym changelogu
            /// </summary>
            public const int LastViewedChangelog = 209;

            /// <summary>
            /// Pobiera lub ustawia informację o automatycznym naliczaniu oplat.
            /// </summary>
            public const int AutoInterestRate = 210;

            /// <summary>
            /// Pobiera lub ustawia informację o maksymalnej ilości backupów w folderze.
            /// </summary>
            public const int MaxBackups = 211;

            /// <summary>
            /// Pobiera lub ustawia nazwę pliku wykonywalnego edytora schematów.
            /// </summary>
            public const int EditorProgram = 212;

            /// <summary>
            /// Pobiera lub ustawia parametry uruchamiania edytora schematów.
            /// </summary>
            public const int EditorProgramArgs = 213;

            /// <summary>
            /// Pobiera lub ustawia nazwę drukarki do etykiet używanej przez edytor schematów.
            /// </summary>
            public const int EditorLabelPrinter = 214;

            /// <summary>
            /// Pobiera lub ustawia wielkość liter.
            /// </summary>
            public const int CharacterCasing = 215;
            #endregion
            #region Fiscal Printer Setting
            /// <summary>
            /// Pobiera lub ustawia flagę informującą o podłączeniu kasy fiskalnej.
            /// </summary>
            public const int FiscalPrinter = 301;

            /// <summary>
            /// Pobiera lub ustawia do którego portu podłączona jest kasa fiskalna.
            /// </summary>
            public const int FiscalPrinterCOM = 302;

            /// <summary>
            /// Pobiera lub ustawia prędkość komunikacji z kasą fiksalną.
            /// </summary>
            public const int FiscalPrinterBaudRate = 303;

            /// <summary>
            /// Pobiera lub ustawia właściwości protokołu DASZ.
            /// </summary>
            public const int FiscalPrinterProtocol = 304;

            /// <summary>
            /// Pobiera lub ustawia właściwości protokołu DASZ.
            /// </summary>
            public const int FiscalPrinterTechnicalZeroSymbol = 305;

            /// <summary>
            /// Pobiera lub ustawia właściwości komunikacji kasy.
            /// </summary>
            public const int FiscalPrinterDataBits = 308;

            /// <summary>
            /// Pobiera lub ustawia właściwości komunikacji kasy.
            /// </summary>
            public const int FiscalPrinterStopBits = 309;

            /// <summary>
            /// Pobiera lub ustawia właściwości komunikacji kasy.
            /// </summary>
            public const int FiscalPrinterParity = 310;

            /// <summary>
            /// Pobiera lub ustawia właściwości komunikacji kasy.
            /// </summary>
            public const int FiscalPrinterHandshake = 311;

            /// <summary>
            /// Pobiera lub ustawia informację o drukowaniu logowania w kasie fiskalnej.
            /// </summary>
            public const int FiscalPrinterLoginPrint = 313;

            /// <summary>
            /// Pobiera lub ustawia informację co zrobić w przypadku braku papieru w drukarce fiskalnej.
            /// </summary>
            public const int FiscalPrinterSavePtuMethod = 314;
            #endregion
            #region BarCode Setting
            /// <summary>
            /// Pobiera lub ustawia informację do którego portu podłączony jest czytnik kodów kreskowych.
            /// </summary>
            public const int BarCodeCOM = 403;
            #endregion
        }
    }
}
