/*
 * Runs two background-worker countdowns and updates the window's footer status, update indicator
 * and CPU labels. Each countdown handler builds a CountdownState owned by this window and has the
 * UI thread run its ReadGlobalMinutes. It then loops once per second, asking the UI thread to show
 * the counter and decrementing setTimer. The loop ends when the worker is cancelled, or when
 * setTimer is zero or less, in which case InitializeShutdownAction runs on the worker thread. The
 * remaining methods set WPF control content or visibility, so they must run on the UI thread.
 */
namespace Shutdown_Timer
{
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Threading;
	using Shutdown_Timer.LocalResources;
	using Microsoft.Win32;
	using System.Windows.Threading;
	using System.Windows.Media.Animation;
	using WinForms = System.Windows.Forms;
	using System.ComponentModel;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window, IDataReceiver
	{
		#region AfterClosingTaskbarTimer>BGW

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessRunningCountdownWork(object a, DoWorkEventArgs b)
		{
			var param = new CountdownState();
			param.Owner = this;
			param.setTimer = 0;
			// Dispatcher.Invoke is synchronous, so the loop starts only after ReadGlobalMinutes
			// has finished on the UI thread. If setTimer is still zero after that, the shutdown
			// action starts on the first pass.
			Dispatcher.Invoke(new UiAction(param.ReadGlobalMinutes), new object[] { });

			while (true)
			{
				// Cancellation is checked once per pass, so a cancel request takes effect within
				// about one second.
				if (TimerWorker.CancellationPending)
				{
					TimerWorker.CancelAsync();
					return;
				}
				if (param.setTimer <= 0)
				{
					InitializeShutdownAction();
					return;
				}
				// The counter is shown before it is decremented. Starting from 3, it shows 3, 2
				// and 1, and the action starts after about three seconds.
				Dispatcher.Invoke(new UiAction(param.ShowCounter), new object[] { });
				param.setTimer--;
				Thread.Sleep(1000);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessStoppedCountdownWork(object a, DoWorkEventArgs b)
		{
			var param = new CountdownState();
			param.Owner = this;
			param.setTimer = 0;
			Dispatcher.Invoke(new UiAction(param.ReadGlobalMinutes), new object[] { });

			while (true)
			{
				if (TimerWorker.CancellationPending)
				{
					TimerWorker.CancelAsync();
					return;
				}
				// Same loop as ProcessRunningCountdownWork with the branches reversed: positive counts
				// tick, and zero or less starts the action.
				if (param.setTimer > 0)
				{
					Dispatcher.Invoke(new UiAction(param.ShowCounter), new object[] { });
					param.setTimer--;
					Thread.Sleep(1000);
				}
				else
				{
					InitializeShutdownAction();
					return;
				}
			}
		}
		#endregion

		#region UIKnopff
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowAppTitleWithVersion()
		{
			labelFooterStatus.Content = "Galnelia Systems Shutdown Timer " + appVersionInfo.ProductVersion;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowCheckingUpdatesStatus()
		{
			// GetString looks the key up in LangResources for the current UI culture.
			labelFooterStatus.Content = LangResources.ResourceManager.GetString("codeCheckUpdates");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowNewUpdateState()
		{
			// The transition is animated. The "NewUpdate" state must be defined among LayoutRoot's
			// visual states, or nothing changes.
			VisualStateManager.GoToElementState(LayoutRoot, "NewUpdate", true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowUpToDateStatus()
		{
			labelFooterStatus.Content = LangResources.ResourceManager.GetString("codeUpdatesLatest");
			// The dialog appears only while isManualUpdateCheck is set. Otherwise only the footer label
			// changes.
			if (isManualUpdateCheck)
			{
				MessageBox.Show(LangResources.ResourceManager.GetString("codeUpdatesLatest1"), "", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowUpdateTimeoutStatus()
		{
			labelFooterStatus.Content = LangResources.ResourceManager.GetString("codeUpdatesTimeout");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowRefreshSymbol()
		{
			RefreshSymbol.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Report cpu stats
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowCpuInfo()
		{
			labelCPUHeaderInfo.Content = CpuName;
			lblCPUCores.Content = "Physcial: " + CpuCoreCount + " Logical: " + CpuLogicalProcessorCount;
			lblCPUSpeed.Content = CpuSpeedMhz + "Mhz";
			lblCPUArch.Content = CpuArchBits + " Bit";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HideRefreshSymbol()
		{
			RefreshSymbol.Visibility = System.Windows.Visibility.Hidden;
			// Besides hiding the symbol, this re-enables ButtonCPUInfoRefresh. ShowRefreshSymbol
			// does not change the button.
			ButtonCPUInfoRefresh.IsEnabled = true;
		}
		#endregion
	}
}
