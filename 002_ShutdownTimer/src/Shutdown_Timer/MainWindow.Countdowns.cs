/*
 * Sets the window's starting date fields, chooses where the configuration database and license
 * file are stored, and holds the countdown loops that trigger the shutdown action. Each countdown
 * method has the DoWork handler signature. It builds a CountdownState, reads the starting count
 * through a synchronous Dispatcher.Invoke, then ticks once a second, sending each display update
 * back through the Dispatcher. A loop ends when TimerWorker reports a pending cancellation, or
 * when the count reaches zero and InitializeShutdownAction is called. The loops are identical
 * except CpuAboveCountdownWork, which also calls TimerWorker.CancelAsync after firing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataReceiver
    {
        private void SetDatesAndConfigPaths()
        {
            ChangeControlTheme("Windows Native");
            // Setting DisplayDateStart to the current moment keeps earlier days out of the
            // calendar's range. The text fields are filled using the current culture's short date
            // and time formats.
            calDate.DisplayDateStart = DateTime.Now;
            calDate.DisplayDate = DateTime.Now;
            textDate.Text = DateTime.Now.ToShortDateString();
            // The wake-up picker gets the same lower bound and initial value as the main calendar.
            pickerWakeupDate.DisplayDateStart = DateTime.Now;
            pickerWakeupDate.DisplayDate = DateTime.Now;
            pickerWakeupDate.Text = DateTime.Now.ToShortDateString();
            textWakeupTime.Text = DateTime.Now.ToShortTimeString();

            // Setting Configuration Path.
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable"))
            {
                // When no file named portable exists in the executable's directory, both the
                // database and the license go under the user's roaming ApplicationData folder.
                ConfigDbPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\ShutdownTimer.license";
            }
            else
            {
                // Portable mode: the presence of the marker file puts both files beside the
                // executable.
                ConfigDbPath = AppDomain.CurrentDomain.BaseDirectory + "\\config.db";
                LicensePath = AppDomain.CurrentDomain.BaseDirectory + "\\ShutdownTimer.license";
            }
        }

        private static void ShowConfigUpdateError()
        {
            MessageBox.Show("There was an error with updating the configuration, please contact Galnelia System", "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void SetTimeText()
        {
            textTimeTime.Text = DateTime.Now.ToShortTimeString();
        }

        private void DisableAdapterList()
        {
            comboAdapters.IsEnabled = false;
        }

        private void LoadAndRunTask()
        {
            // The profile is loaded before RunSelectedAction is called, so the action that runs
            // depends on what that load leaves selected.
            LoadTask(autoProfile, false);
            RunSelectedAction();
        }

        private void ShowDateInHistoryMessage()
        {
            lblTimerStatus.Content = "The Date is in history and can not be used.";
        }

        /// <summary>
        /// Counts down one step per second and then calls InitializeShutdownAction. For example, if
        /// ReadGlobalMinutes sets setTimer to 3, ShowCounter runs with 3, 2 and 1, and the action
        /// fires on the fourth pass after about three seconds of sleep.
        /// </summary>
        private void TimeCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            // Zero is only a placeholder; the Invoke below is synchronous, so ReadGlobalMinutes has
            // set the real count before the loop reads it. If it leaves zero, the action fires on
            // the first pass.
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                // Cancellation is checked before the zero test, so a stop request that arrives as
                // the count runs out still prevents the action. Because of the one-second sleep, a
                // request can take up to a second to be seen.
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                // Testing <= 0 rather than == 0 also fires immediately if the count starts at zero
                // or below.
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                // ShowCounter runs before the decrement, so it displays the count still remaining
                // on this pass.
                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                // The one-second sleep sets the tick length; a count of N takes roughly N seconds
                // plus the time of the UI calls.
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Same loop as TimeCountdownWork, with one extra step when the count runs out.
        /// </summary>
        private void CpuAboveCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    // This is the only countdown that also requests TimerWorker cancellation after
                    // firing the action.
                    TimerWorker.CancelAsync();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Same countdown as TimeCountdownWork; its starting value also comes from
        /// ReadGlobalMinutes.
        /// </summary>
        private void CpuBelowCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Identical loop again: cancellation check, zero check, display, decrement, one-second
        /// sleep.
        /// </summary>
        private void CpuTempAboveCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Identical countdown; any change to the tick logic has to be repeated in every one of
        /// these methods.
        /// </summary>
        private void CpuTempBelowCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Same countdown; it stops only through TimerWorker's cancellation flag, so it must be
        /// attached to that worker to be cancellable.
        /// </summary>
        private void IdleCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Identical countdown; InitializeShutdownAction is called on this method's own thread, not
        /// through the Dispatcher.
        /// </summary>
        private void NetworkAboveCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Last copy of the countdown. Like the others, it returns without touching
        /// DoWorkEventArgs, so it sets neither e.Cancel nor e.Result.
        /// </summary>
        private void NetworkBelowCountdownWork(object sender, DoWorkEventArgs e)
        {
            CountdownState state = new CountdownState();
            state.Owner = this;
            state.setTimer = 0;
            this.Dispatcher.Invoke(new UiAction(state.ReadGlobalMinutes));
            do
            {
                if (TimerWorker.CancellationPending)
                {
                    TimerWorker.CancelAsync();
                    return;
                }
                if (state.setTimer <= 0)
                {
                    InitializeShutdownAction();
                    return;
                }

                this.Dispatcher.Invoke(new UiAction(state.ShowCounter));
                state.setTimer--;
                System.Threading.Thread.Sleep(1000);
            } while (true);
        }
    }
}
