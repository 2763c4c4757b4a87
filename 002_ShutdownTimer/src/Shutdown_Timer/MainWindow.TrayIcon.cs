/*
 * Handles the tray icon's click, exit and restore actions. Each one either brings the window back
 * or closes it through the shared helpers ShowWindow, SetWindowState, SetNotifyIconVisible and
 * CloseWindow, and reads or clears the minimiseOnClose and minimiseEnableAct flags.
 */
using System;
using System.Windows;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// Restores the window from the tray icon; the icon is hidden here only while
        /// minimiseOnClose or minimiseEnableAct is set.
        /// </summary>
        private void OnTrayIconMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ShowWindow(this);
            if (IsAlwaysTrue())
            {
                // Here the Normal state is set only when IsAlwaysTrue() returns true.
                SetWindowState(Window, WindowState.Normal);
            }
            if (minimiseOnClose || minimiseEnableAct)
            {
                if (IsTrayIconVisible(trayIcon))
                {
                    SetNotifyIconVisible(trayIcon, false);
                }
            }
        }

        private void OnTrayExitClick(object sender, EventArgs e)
        {
            // The icon is hidden first, whatever the flags are.
            SetNotifyIconVisible(trayIcon, false);
            if (!IsAlwaysFalse())
            {
                // The flag is cleared before CloseWindow runs, so any close handling that reads
                // minimiseOnClose sees false; this is skipped only if IsAlwaysFalse() returns
                // true.
                minimiseOnClose = false;
            }
            CloseWindow(this);
        }

        private void OnTrayRestoreClick(object sender, EventArgs e)
        {
            ShowWindow(this);
            if (IsAlwaysTrue())
            {
                if (minimiseOnClose || (IsAlwaysTrue() && minimiseEnableAct))
                {
                    if (IsTrayIconVisible(trayIcon))
                    {
                        SetNotifyIconVisible(trayIcon, false);
                    }
                }
                // This check hides a still-visible icon whatever minimiseOnClose and
                // minimiseEnableAct are.
                if (IsTrayIconVisible(trayIcon))
                {
                    SetNotifyIconVisible(trayIcon, false);
                }
            }
            // Unlike the click handler, this sets the Normal state whatever IsAlwaysTrue()
            // returns.
            SetWindowState(Window, WindowState.Normal);
        }
    }
}
