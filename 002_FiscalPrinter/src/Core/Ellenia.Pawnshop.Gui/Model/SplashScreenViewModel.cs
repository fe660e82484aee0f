/*
 * Shows a splash window bound to this view model, then runs the queued startup actions one after
 * another on a background task. Before each action runs, its name and image are posted to the
 * window through the window's dispatcher. Steps are queued with chained AddStep calls and must all
 * be added before Start, because the task enumerates the list. If a step fails, it is logged, the
 * user sees a dialog, the window closes and the rest are skipped. If all steps succeed, a
 * continuation on the caller's thread runs the success callback with the window.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;
using Ellenia.Core.Services.Model;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;

namespace Ellenia.Pawnshop.Gui.Model {
    public class SplashScreenViewModel : Ellenia.Core.Gui.Model.Base.ViewModel {
        /// <summary>
        /// One queued startup action, with the label and image shown while it runs.
        /// </summary>
        private class StepInfo {
            public string Name { get; set; }
            public string Image { get; set; }
            public System.Action Action { get; set; }
        }

        /// <summary>
        /// Milliseconds to pause after posting a display update, so the window can render it before
        /// the next blocking work starts.
        /// </summary>
        const int StepInterval = 50;
        private log4net.ILog _logger = LogManager.GetLogger(typeof(SplashScreenViewModel));
        private string _currentStepName;
        private string _currentStepImage;

        /// <summary>
        /// initialInfo and initialImage are what the window shows before the first step's label
        /// arrives.
        /// </summary>
        public SplashScreenViewModel(string splashImage, string initialInfo = null, string initialImage = null) {
            SplashImage = splashImage;
            Steps = new List<StepInfo>();

            CurrentStepName = initialInfo;
            CurrentStepImage = initialImage;
        }

        private IList<StepInfo> Steps { get; set; }
        public string CurrentStepName {
            get { return _currentStepName; }
            set {
                SetProperty(ref _currentStepName, value, () => CurrentStepName);
            }
        }

        public string CurrentStepImage {
            get { return _currentStepImage; }
            set {
                SetProperty(ref _currentStepImage, value, () => CurrentStepImage);
            }
        }

        public string SplashImage { get; set; }

        /// <summary>
        /// Returns this so that calls can be chained. A null action only fails when its step runs,
        /// as a NullReferenceException handled by the general error path.
        /// </summary>
        public SplashScreenViewModel AddStep(System.Action action, string info = null, string image = null) {
            Steps.Add(new StepInfo { Action = action, Name = info, Image = image });
            return this;
        }


        /// <summary>
        /// Must be called on a thread with a synchronization context, such as the UI thread, or
        /// FromCurrentSynchronizationContext throws. Start returns as soon as the task is started,
        /// and results come back only through the callbacks.
        /// </summary>
        public void Start(string endingInfo = null, string endingImage = null, Action<Window> onSuccessAction = null, Action<Exception> onErrorAction = null) {
            SplashScreenView splashScreenView = new SplashScreenView();
            splashScreenView.DataContext = this;
            splashScreenView.Show();

            System.Threading.Thread.Sleep(StepInterval);

            Task startupTask = new Task(() => {
                // Since C# 5 each iteration has its own step variable, so each queued dispatcher
                // callback sees its own step.
                foreach (StepInfo step in Steps) {
                    // BeginInvoke does not wait, so the label update and the step's work can
                    // overlap. The following sleep gives the update time to appear first.
                    splashScreenView.Dispatcher.BeginInvoke(new System.Action(() => {
                        CurrentStepName = step.Name;
                        CurrentStepImage = step.Image;
                    }));
                    System.Threading.Thread.Sleep(StepInterval);
                    try {
                        _logger.Info("Starting step: " + (step.Name));
                        step.Action();
                        System.Windows.Forms.Application.DoEvents();
                    } catch (Ellenia.Core.Services.Model.LicenceException ex) {
                        _logger.Fatal(step.Name, ex);
                        splashScreenView.Dispatcher.Invoke(new System.Action(() => {
                            string message = string.Format("Wystąpił błąd podczas uruchamiania programu\nOperacja: {0}\n\n{1}", step.Name, ex.Message);
                            Core.Gui.Model.Base.MessageBox.ShowMessage(message, ex.Details, true, splashScreenView);
                            splashScreenView.Close();
                        }));
                        // Rethrowing stops the loop, so later steps are skipped, and faults the
                        // task, which cancels the success continuation.
                        throw;
                    } catch (Exception ex) {
                        _logger.Fatal(step.Name, ex);
                        splashScreenView.Dispatcher.Invoke(new System.Action(() => {
                            string message = string.Format("Wystąpił błąd podczas uruchamiania programu\nOperacja: {0}\n\nCzy chcesz aby program wykonał próbę automatycznego rozwiązania problemu?", step.Name);
                            string details = "Przyczyną problemów z uruchomieniem programu mogą być:\r\n" +
"  - Niedostępny serwer bazy danych 'SQL Server'. Możesz wykonać próbę automatycznego rozwiązania problemu.\r\n" +
"  - Niepoprawna konfiguracja programów antywirusowych. Jeśli bezpośrednio przed wystąpieniem błędu, były\r\n" +
"    instalowane lub modyfikowane programy antywirusowe, sprawdź czy nie została zablokowana usługa \r\n" +
"    'SQL Serwer' lub program 'Pawnshop.Gui.exe' i dokonaj ewentualnych zmian. \r\n" +
"  - Niepoprawna instalacja programu (brak wymaganych komponentów). Możesz powtorzyć instalację programu.\r\n" +
"---------------------------------------------------------------------------------------------------------\r\n" + ex.ToString();

                            if (onErrorAction != null && Core.Gui.Model.Base.MessageBox.ShowQuestion(message, details, splashScreenView)) {
                                splashScreenView.Close();
                                onErrorAction(ex);
                            } else
                                splashScreenView.Close();
                        }));
                        throw;
                    }
                }

                // After the last step, the ending text replaces that step's label.
                splashScreenView.Dispatcher.BeginInvoke(new System.Action(() => {
                    CurrentStepName = endingInfo;
                    CurrentStepImage = endingImage;
                }));
                System.Threading.Thread.Sleep(StepInterval);
            }
            );

            // Because of NotOnFaulted, this runs only when every step completed, and it runs on
            // the thread that called Start.
            startupTask.ContinueWith(t => {
                if (startupTask.Exception == null) {
                    try {
                        // The callback receives the splash window while it is still open. This
                        // code closes the window only if the callback throws.
                        onSuccessAction?.Invoke(splashScreenView);
                    } catch (Exception ex) {
                        Core.Gui.Model.Base.MessageBox.ShowError("Wystąpił błąd podczas uruchamiania programu", ex, splashScreenView);
                        splashScreenView.Close();
                    }
                }
            }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            startupTask.Start();
        }
    }
}
