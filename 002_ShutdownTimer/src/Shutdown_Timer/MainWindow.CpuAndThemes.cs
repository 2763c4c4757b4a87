/*
 * Handles the window's monitoring and appearance actions. Clicks on the CPU usage, CPU temperature
 * and memory panels start the matching monitor work and switch TabCPU to that page. The add-task
 * buttons validate input, append a Task to the tasks collection and open the task box. Both
 * add-task handlers first check CheckTextHandlerState on Watcher and show the license dialog
 * instead when that check fails. ChangeControlTheme replaces the application-wide implicit styles
 * for Button, TextBox and ComboBox. ChangeScheme sets gradient colours on this window and on
 * appSettings, and only swaps the button style when CurrentTheme is "Default", so the theme has to
 * be set before the scheme.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Shutdown_Timer
{
	public partial class MainWindow : Window, IDataReceiver, IComponentConnector
	{
		private void OnCpuUsageClick(object sender, MouseButtonEventArgs e)
		{
			// Any exception from starting the monitor is reported in a message box, and the tab
			// stays unchanged because the selection line after the failing call is skipped.
			try
			{
				RunCpuUsageWork(this.cpuUsageMonitor);
				this.TabCPU.SelectedIndex = 1;
			}
			catch (Exception)
			{
				MessageBox.Show("There was a problem running the CPU Service, Please Contact Galnelia Systems", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void OnCpuTempClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Temperature monitoring starts only when a process with this name is running;
				// otherwise the user is offered a download page and the tab stays where it is.
				if (IsProcessRunning("Core Temp"))
				{
					RunCpuTempWork(this.cpuTempMonitor);
					this.TabCPU.SelectedIndex = 2;
				}
				else
				{
					if (MessageBox.Show("Core Temp needs to be running and enabled in order for CPU Temperature to be detected.\n\nIf you do not have Core Temp you can download it now.\nWould you like to download Core Temp now?", "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
					{
						System.Diagnostics.Process.Start("http://www.alcpu.com/CoreTemp/");
					}
				}
			}
			catch (Exception)
			{
				MessageBox.Show("There was a problem running the CPU Temperature Service, Please Contact Galnelia Systems", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void OnMemoryClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The memory page is tab index 3, after usage (1) and temperature (2).
				RunMemUsageWork(this.memUsageMonitor);
				this.TabCPU.SelectedIndex = 3;
			}
			catch (Exception)
			{
				MessageBox.Show("There was a problem running the CPU Service, Please Contact Galnelia Systems", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void AddCpuUsageTaskClick(object sender, RoutedEventArgs e)
		{
			// When the check fails, no task is added; the license dialog is shown modally and the
			// handler ends.
			bool flag = !CheckTextHandlerState(this.Watcher);
			if (flag)
			{
				MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.license.ShowDialog();
			}
			else if (IsValidNumber(this.textCPUUValue.Text))
			{
				try
				{
					// Convert.ToInt32 throws on a non-numeric minutes field such as "abc", which
					// lands in the catch below, so no task is added and the box is not opened;
					// only the value field goes through IsValidNumber.
					this.tasks.Add(new Task
					{
						Module = "CPU Usage",
						FirstValue = this.comboCPUUCondition.Text,
						SecondValue = this.textCPUUValue.Text,
						Status = null,
						Minutes = Convert.ToInt32(this.textCPUUMinutes.Text)
					});
					GoToVisualState(this.LayoutRoot, "TaskBoxOpen", true);
					this.isTaskBoxOpen = true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			else
			{
				MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		public void ChangeControlTheme(string theme)
		{
			if (theme == "Default")
			{
				// On OS major version 5 or lower, the Default theme is not applied at all and
				// CurrentTheme keeps its previous value.
				if (Environment.OSVersion.Version.Major <= 5)
				{
					return;
				}
				this.currentStyle = (Style)Application.Current.Resources["style1Btn"];
				// Each type key is removed before it is reassigned so the implicit style entry is
				// replaced for the whole application; currentStyle is reused as a temporary holder
				// for each of the three styles in turn.
				if (Application.Current.Resources.Contains(typeof(Button)))
				{
					Application.Current.Resources.Remove(typeof(Button));
				}
				Application.Current.Resources[typeof(Button)] = this.currentStyle;
				this.currentStyle = (Style)Application.Current.Resources["style1Text"];
				if (Application.Current.Resources.Contains(typeof(TextBox)))
				{
					Application.Current.Resources.Remove(typeof(TextBox));
				}
				Application.Current.Resources[typeof(TextBox)] = this.currentStyle;
				this.currentStyle = (Style)Application.Current.Resources["style1Combo"];
				if (Application.Current.Resources.Contains(typeof(ComboBox)))
				{
					Application.Current.Resources.Remove(typeof(ComboBox));
				}
				Application.Current.Resources[typeof(ComboBox)] = this.currentStyle;
				this.CurrentTheme = "Default";
			}
			else if (theme == "Windows Native")
			{
				if (Application.Current.Resources.Contains(typeof(TextBox)))
				{
					Application.Current.Resources.Remove(typeof(TextBox));
				}
				// An empty Style for each control type leaves those controls with their system
				// default appearance.
				Application.Current.Resources[typeof(TextBox)] = new Style(typeof(TextBox));
				if (Application.Current.Resources.Contains(typeof(Button)))
				{
					Application.Current.Resources.Remove(typeof(Button));
				}
				Application.Current.Resources[typeof(Button)] = new Style(typeof(Button));
				if (Application.Current.Resources.Contains(typeof(ComboBox)))
				{
					Application.Current.Resources.Remove(typeof(ComboBox));
				}
				Application.Current.Resources[typeof(ComboBox)] = new Style(typeof(ComboBox));
				this.CurrentTheme = "Windows Native";
			}
		}

		/// <summary>
		/// Scheme names other than "Blue" and "Silver" fall through both branches and change
		/// nothing.
		/// </summary>
		public void ChangeScheme(string theme)
		{
			if (theme == "Blue")
			{
				Color startColor = (Color)ColorConverter.ConvertFromString("#FF78A0C6");
				Color endColor = (Color)ColorConverter.ConvertFromString("#FFBED0D0");
				this.appSettings.StartColourStop.Color = startColor;
				this.appSettings.EndColourStop.Color = endColor;
				this.GradientStart.Color = startColor;
				this.GradientEnd.Color = endColor;
				// The colours change on every OS and theme, but the button style and the scheme
				// combo text only update under the Default theme on OS major version above 5;
				// under "Windows Native" the native button styles are kept.
				if (this.CurrentTheme == "Default" && Environment.OSVersion.Version.Major > 5)
				{
					this.currentStyle = (Style)Application.Current.Resources["style1Btn"];
					if (Application.Current.Resources.Contains(typeof(Button)))
					{
						Application.Current.Resources.Remove(typeof(Button));
					}
					Application.Current.Resources[typeof(Button)] = this.currentStyle;
					this.appSettings.comboColourScheme.Text = "Blue";
				}
			}
			else if (theme == "Silver")
			{
				Color startColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
				Color endColor = (Color)ColorConverter.ConvertFromString("#FFBABABA");
				this.appSettings.StartColourStop.Color = startColor;
				this.appSettings.EndColourStop.Color = endColor;
				this.GradientStart.Color = startColor;
				this.GradientEnd.Color = endColor;
				if (this.CurrentTheme == "Default" && Environment.OSVersion.Version.Major > 5)
				{
					// Silver uses its own button style resource rather than style1Btn.
					Style style = (Style)Application.Current.Resources["silverBtn"];
					if (Application.Current.Resources.Contains(typeof(Button)))
					{
						Application.Current.Resources.Remove(typeof(Button));
					}
					Application.Current.Resources[typeof(Button)] = style;
					this.appSettings.comboColourScheme.Text = "Silver";
				}
			}
		}

		private void OnSilverSchemeClick(object sender, MouseButtonEventArgs e)
		{
			this.ChangeScheme("Silver");
		}

		private void OnBlueSchemeClick(object sender, MouseButtonEventArgs e)
		{
			this.ChangeScheme("Blue");
		}

		private void AddIdleTaskClick(object sender, RoutedEventArgs e)
		{
			// This is the same license gate as in AddCpuUsageTaskClick, so an idle task is only
			// added once the check passes.
			bool flag = !CheckTextHandlerState(this.Watcher);
			if (flag)
			{
				MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.license.ShowDialog();
			}
			else if (IsValidNumber(this.textIdleTime.Text))
			{
				try
				{
					// Idle tasks keep the idle time in FirstValue, leave SecondValue null and use
					// Minutes 0, unlike CPU usage tasks, which read minutes from their own field.
					this.tasks.Add(new Task
					{
						Module = "Idle",
						FirstValue = this.textIdleTime.Text,
						SecondValue = null,
						Status = null,
						Minutes = 0
					});
					GoToVisualState(this.LayoutRoot, "TaskBoxOpen", true);
					this.isTaskBoxOpen = true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			else
			{
				MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
	}
}
