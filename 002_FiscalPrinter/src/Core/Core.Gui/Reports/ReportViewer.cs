/*
 * Turns Word templates into filled documents and then opens or prints them. Callers build a viewer
 * and feed it plain key/value codes and data tables through the chained Add methods. They then
 * call one Generate overload, which fills templates via ReportGenerator and leaves the resulting
 * path in _filePath. Show and Print then act on that path: Show launches a configured editor or
 * the file's own handler and can drive printing by keystrokes, while Print sends the file straight
 * to a named printer. DoPrintout wraps this sequence with a confirmation question, company-wide
 * codes, a wait cursor and error reporting.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Forms;
using System.Drawing.Printing;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using MessageBox = Ellenia.Core.Gui.Model.Base.MessageBox;
using Cursors = System.Windows.Input.Cursors;

namespace Ellenia.Core.Gui.Reports
{ 
    public class ReportViewer: IDisposable
    {
        #region Consts
        public const string CUSTOMERS = "Klienci";
        public const string CUSTOMERS_ITEM = "Klienci - dane klienta";
        public const string SETTINGS = "Ustawienia";
        public const string SCHEDULE_PLANNIG = "Terminarz - zadania zaplanowane";
        public const string SCHEDULE_HISTORY = "Terminarz - historia zadań wykonanych";

        /// <summary>
        /// Reserved plain-code keys for a table's criteria description and title; a caller code
        /// with either name collides with them.
        /// </summary>
        public const string _tableInfo = "lista_opis";
        public const string _tableTitle = "lista_tytul";
        #endregion

        /// <summary>
        /// Codes substituted as single values in every template; the dictionary is rebuilt on each
        /// AddPlainCodes call.
        /// </summary>
        private Dictionary<string, object> _plainCodes;
        private DataSet _tableCodes;
        /// <summary>
        /// Path of the last generated or written file. Show(bool) and Print(string) act on it, so a
        /// Generate, File or NewFile call must come first.
        /// </summary>
        private string _filePath;

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(String Name);

        public ReportViewer()
        {
            _plainCodes = new Dictionary<string, object>();
            _tableCodes = new DataSet();

            Settings = ServiceLocator.GetService<CoreSettings>();
        }

        #region Propertis

        public CoreSettings Settings { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Merges the new codes into the existing ones. Any key already present makes ToDictionary
        /// throw, and a criteria text is added under lista_opis.
        /// </summary>
        public ReportViewer AddPlainCodes(IDictionary<string, object> codes, string tableCriterions = null)
        {
            _plainCodes = _plainCodes.Concat(codes).ToDictionary(x => x.Key, y => y.Value);

            if(!string.IsNullOrEmpty(tableCriterions))
                _plainCodes.Add(_tableInfo, tableCriterions);

            return this;
        }

        public ReportViewer AddTableCodes(DataTable table)
        {
            _tableCodes.Tables.Add(table);
            return this;
        }

        /// <summary>
        /// Stores the criteria and title under the reserved keys with Dictionary.Add, so this
        /// overload works once per viewer; a second call throws on the duplicate key. A null title
        /// is stored as a null value.
        /// </summary>
        public ReportViewer AddTableCodes(DataTable table, string tableCriterions, string tableTitle = null)
        {
            _tableCodes.Tables.Add(table);
            _plainCodes.Add(_tableInfo, tableCriterions);
            _plainCodes.Add(_tableTitle, tableTitle);

            return this;
        }

        public ReportViewer Generate(IList<Template> templates, IList<Document> documents)
        {
            string mainTemplate = null;
            var docs = new List<DocData>();
            foreach (var item in templates.Where(x => x.IsChecked))
            {
                // The first checked template names the merged temp file.
                if (mainTemplate == null)
                    mainTemplate = item.Name;

                var data = ReportGenerator.GetWordReport(GetTemplatePath(item.Name), _tableCodes, _plainCodes, false);
                
                // Saved templates are appended to the caller's list whatever the copy count, even
                // when Copies is 0.
                if (item.Save)
                    documents.Add(new Document { Title = item.Name, Data = data });

                // Each copy reuses the same bytes. A page break follows a copy when the template
                // asks for it or when it is the last copy, so Copies 3 with CopyPageBreak off
                // gives breaks false, false, true.
                for (int i = 0; i < item.Copies; i++)
                    docs.Add(new DocData { Bytes = data, PageBreak = item.CopyPageBreak || i == item.Copies- 1 });
            }

            if (docs.Any())
            {
                _filePath = GetTempFile(mainTemplate);
                ReportGenerator.MergeDocuments(docs, _filePath);
            }
            else
            {
                // With nothing to merge, the path is cleared, so Show and Print then do nothing.
                _filePath = null;
            }

            return this;
        }

        /// <summary>
        /// Shared by all viewers. It grows whenever a temp name is locked and is never reset, so
        /// later files keep the higher number.
        /// </summary>
        static int _sequence = 1;
        public ReportViewer Generate(string template, string destination)
        {
            // _filePath briefly holds the template path, then the destination, which WriteAllBytes
            // overwrites if it exists.
            _filePath = GetTemplatePath(template);
            var data = ReportGenerator.GetWordReport(_filePath, _tableCodes, _plainCodes, false);

            _filePath = destination;
            System.IO.File.WriteAllBytes(_filePath, data);
            return this;
        }

        /// <summary>
        /// Returns the filled bytes without writing a file, but still leaves _filePath pointing at
        /// the template.
        /// </summary>
        public byte[] GetData(string template)
        {
            _filePath = GetTemplatePath(template);
            return ReportGenerator.GetWordReport(_filePath, _tableCodes, _plainCodes, false);
        }

        public ReportViewer Generate(string template)
        {
            _filePath = GetTemplatePath(template);
            var data = ReportGenerator.GetWordReport(_filePath, _tableCodes, _plainCodes, false);
            File(template, data);
            return this;
        }

        public void Show(bool autoPrinting)
        {
            Show(_filePath, autoPrinting);
        }

        public ReportViewer NewFile()
        {
            // A blank document starts from the default.docx resource embedded in this assembly and
            // is written to a temp file named "Nowy dokument".
            using(var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ellenia.Core.Gui.Reports.default.docx"))
            {
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                return File("Nowy dokument", bytes);
            }
        }

        public ReportViewer File(string name, byte[] data)
        {
            // Writes to a fresh temp path derived from the name, replacing an unlocked older file
            // of that name.
            _filePath = GetTempFile(name);
            System.IO.File.WriteAllBytes(_filePath, data);
            return this;
        }

        public void Show(string path)
        {
            // Uses the configured AutoPrinting setting.
            Show(path, Settings.AutoPrinting);
        }

        public void Show(string path, bool autoPrinting)
        {
            if (!string.IsNullOrEmpty(path))
                StartProcess(path, 1, autoPrinting);
        }

        public void Print(string path, string printer)
        {
            if (string.IsNullOrEmpty(path))
                return;

            // Prints through Spire.Doc to the named printer without user interaction;
            // StandardPrintController shows no progress dialog.
            using (var document = new Spire.Doc.Document(path))
            {
                document.PrintDialog = new PrintDialog();
                var printDoc = document.PrintDocument;
                printDoc.PrinterSettings.PrinterName = printer;
                printDoc.PrintController = new StandardPrintController();
                printDoc.Print();
              }
        }

        public void Print(string printer)
        {
            Print(_filePath, printer);
        }

        private void StartProcess(string path, int copies, bool printDirect)
        {
            try
            {
                ProcessStartInfo processStartInfo;

                // With an editor configured, that program is run directly with arguments from
                // GetProgramArgs; otherwise the document path itself is started. Any failure is
                // rethrown with a message telling the user to check the default .docx program.
                if (!string.IsNullOrWhiteSpace(Settings.EditorProgram))
                {
                    processStartInfo = new ProcessStartInfo
                    {
                        FileName = Settings.EditorProgram,
                        Arguments = GetProgramArgs(path),
                        UseShellExecute = false
                    };
                }
                else
                {
                    processStartInfo = new ProcessStartInfo { FileName = path };
                }

                using (var proc = Process.Start(processStartInfo))
                {
                    // Waits for the program to go idle plus half a second, brings its window
                    // forward, then types Ctrl+P, the copy count, Enter and Alt+F4. The keys go to
                    // whichever window has focus at that moment.
                    if(printDirect && proc != null)
                    {
                        proc.WaitForInputIdle();
                        Thread.Sleep(500);
                        SetForegroundWindow(proc.MainWindowHandle);
                        SendKeys.SendWait( "^p");
                        SendKeys.SendWait (string.Format("{0}", copies));
                        SendKeys.SendWait ("~%{F4}");
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("\r\nWystąpił błąd podczas próby otwarcia dokumentu w zewnętrznej aplikacji obsługującej pliki .docx\r\n" +
			                        "Najczęstszą przyczyną problemów jest brak domyślnego programu obsługującego pliki z rozszerzeniem .docx. " +
			                        "Upewnij się że:\r\n" +
			                        " - Masz zainstalowany program obsługujący pliki .docx (np. program 'Word', 'Word Viewer')\r\n" +
			                        " - Program ten jest ustawiony jako domyślny (w tym celu otwórz: 'Panel sterowania->Programy domyślne' wybierz opcję: 'Ustaw programy domyślne'. Odszukaj na liście program 'Word', zaznacz go i wybierz opcję: 'Ustaw ten program jako domyślny') \r\n" +
			                        " - Program ten działa poprawnie. (jeśli przy próbie otwarcia pliku z rozszerzeniem .docx występują problemy należy przeinstalować program 'Word')\r\n\r\n", ex);
            }
        }

        /// <summary>
        /// For path C:\t\a.docx, args "/q &lt;dokument&gt;" give /q "C:\t\a.docx"; args "/q"
        /// without the placeholder give "C:\t\a.docx" /q; empty args give just the quoted path.
        /// </summary>
        private string GetProgramArgs(string path)
        {
            var args = Settings.EditorProgramArgs;
            if (string.IsNullOrWhiteSpace(args))
                return string.Format("\"{0}\"", path);

            var arg = "<dokument>";
            if (args.Contains(arg))
                return args.Replace(arg, "\""+path + "\"");

            return string.Format("\"{0}\" {1}", path, args);
        }

        private string GetTempFile(string template)
        {
            // For template Report with _sequence 1, this gives TemporaryPath + "Report1.docx". If
            // that file exists and cannot be opened exclusively or deleted, the counter rises and
            // "Report2.docx" is tried, recursing until a name is free.
            var path = string.Format("{0}{1}{2}.{3}", Folders.TemporaryPath, template, _sequence, _ext);
            try
            {
                DeleteFile(path);
                return path;
            }
            catch(Exception)
            {
                _sequence++;
                return GetTempFile(template);
            }
        }

        public const string _ext = "docx";
        public static string GetTemplatePath(string name)
        {
            // A template in the user folder overrides the one in the default folder; if neither
            // exists, the default-folder path is still returned.
            var path = string.Format("{0}{1}.{2}", Folders.TemplatesUserPath, name, _ext);
            if (!System.IO.File.Exists(path))
                path = string.Format("{0}{1}.{2}", Folders.TemplatesPath, name, _ext);

            return path;
        }

        private void DeleteFile(string filePath)
        {
            var file = new System.IO.FileInfo(filePath);
            if (file.Exists)
            {
                // Opening with FileShare.None throws if another process, such as the editor, still
                // holds the file, which moves GetTempFile on to the next number.
                using (file.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.None))
                { }
                file.Delete();
            }
        }

        #endregion

        #region  IDisposable

        public void Dispose()
        {
            // Disposes the DataSet holding the tables added through AddTableCodes.
            if(_tableCodes!= null)
                _tableCodes.Dispose();
        }
        #endregion

        public static void DoPrintout(string question, Action<ReportViewer> action, string printer = null, bool handleException = true)
        {
            try
            {
                var settings = ServiceLocator.GetService<CoreSettings>();

                var autoprinting = settings.AutoPrinting;
                // When autoprinting is on, the question gets an extra preview button that flips
                // autoprinting off for this call only. A declined question ends without generating
                // anything.
                if (!string.IsNullOrEmpty(question))
                {
                    var result = MessageBox.ShowQuestion(question, autoprinting ? new MessageBoxAction
                    {
                        Title = "Podgląd wydruku",
                        Icon = "preview.png",
                        Action = () => autoprinting = !autoprinting
                    } : null);

                    if (!result)
                        return;
                }

                // Company-wide codes for the current identity's company go in first, so a code the
                // action adds under the same key throws.
                var globalCodes = new GlobalCodes().GetItemCodes(PrincipalHelper.Identity.Company);
                var viewer = new ReportViewer().AddPlainCodes(globalCodes);

                using (new OverrideCursor(Cursors.Wait))
                {
                    action(viewer);
                    // A given printer means direct printing, which bypasses the preview and the
                    // autoprinting choice.
                    if (string.IsNullOrEmpty(printer))
                        viewer.Show(autoprinting);
                    else
                        viewer.Print(printer);
                }
            }
            catch (Exception ex)
            {
                // With handleException false, the error is wrapped and rethrown so the caller
                // decides how to report it.
                if(handleException)
                    MessageBox.ShowError("Błąd podczas generowania raportu", ex);
                else
                    throw new Exception("Błąd podczas generowania raportu", ex);
            }
        }

        public static void DoPrintout(Action<ReportViewer> action, string printer = null)
        {
            // Asks no question and lets exceptions reach the caller.
            DoPrintout(null, action, printer, false);
        }

    }
}
