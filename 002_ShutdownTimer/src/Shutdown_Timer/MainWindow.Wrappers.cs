/*
 * Most of these static helpers take their arguments as object, cast them to one concrete type and
 * pass them to a single property, operator or method of the framework or of the program's own
 * modules. The result comes back as object, bool or a number. The casts are explicit, so an
 * argument of the wrong type throws InvalidCastException. A null receiver passes the cast and then
 * throws NullReferenceException at the member access. Every helper carries NoInlining, which keeps
 * each one as its own call frame instead of letting the JIT fold it into the caller. The helpers
 * share no state, but some are meant to be chained: a row collection's enumerator is stepped with
 * AdvanceEnumerator before each GetEnumeratorCurrent, and each row is then read by column name.
 */
using Configuration;
using Interop;
using LicenseValidation;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Win32;
using PerformanceCounters;
using Shutdown_Timer.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Shutdown_Timer
{
	public partial class MainWindow : Window, IDataReceiver, IComponentConnector
	{
		/// <summary>
		/// string.Concat turns a null argument into an empty string, so ConcatTwoObjects("a", null)
		/// yields "a"; non-string arguments are joined through their ToString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatTwoObjects(object first, object second)
		{
			return string.Concat(first, second);
		}

		/// <summary>
		/// The value comes back as object, so callers must cast it again; SetTaskSecondValue is the
		/// counterpart that fills it with a string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTaskSecondValue(object task)
		{
			return ((Task)task).SecondValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsWorkerBusy(object worker)
		{
			return ((BackgroundWorker)worker).IsBusy;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsTimeSpanLessThan(TimeSpan left, TimeSpan right)
		{
			return left < right;
		}

		/// <summary>
		/// TimeSpan.FromDays(1.5) gives 36 hours; NaN throws ArgumentException, and values beyond
		/// TimeSpan's range throw OverflowException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan DaysToTimeSpan(double days)
		{
			return TimeSpan.FromDays(days);
		}

		/// <summary>
		/// A sum past TimeSpan.MaxValue throws OverflowException rather than wrapping.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan AddTimeSpans(TimeSpan left, TimeSpan right)
		{
			return left + right;
		}

		/// <summary>
		/// RunCpuUsageWork, RunCpuTempWork, RunMemUsageWork and RunIdleWork differ only in the
		/// module type they cast to, so passing the wrong module throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunCpuUsageWork(object module)
		{
			((CPUUsage)module).Start();
		}

		/// <summary>
		/// Math.Floor rounds toward negative infinity: 2.7 becomes 2, but -2.3 becomes -3.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double FloorValue(double value)
		{
			return Math.Floor(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double ParseDouble(object text)
		{
			return Convert.ToDouble((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunCpuTempWork(object module)
		{
			((CPUTemp)module).Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunMemUsageWork(object module)
		{
			((MemUsage)module).Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunIdleWork(object module)
		{
			((Idle)module).Start();
		}

		/// <summary>
		/// A null string gives 0, while text with a fraction such as "2.5" throws FormatException
		/// instead of rounding, unlike RoundDoubleToInt.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ParseInt(object text)
		{
			return Convert.ToInt32((string)text);
		}

		/// <summary>
		/// Throws OverflowException for NaN, infinity or a magnitude past decimal's range;
		/// CastDoubleToDecimal below fails the same way on those inputs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static decimal ConvertDoubleToDecimal(double value)
		{
			return Convert.ToDecimal(value);
		}

		/// <summary>
		/// decimal.Round uses banker's rounding by default, so 2.345 at 2 decimals gives 2.34 and
		/// 2.355 gives 2.36. A decimals value outside 0 to 28 throws ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static decimal RoundDecimal(decimal value, int decimals)
		{
			return decimal.Round(value, decimals);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTaskThirdValue(object task)
		{
			return ((Task)task).ThirdValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static decimal CastDoubleToDecimal(double value)
		{
			return (decimal)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsDecimalGreater(decimal left, decimal right)
		{
			return left > right;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsDecimalLess(decimal left, decimal right)
		{
			return left < right;
		}

		/// <summary>
		/// The text must match the format character for character, separators included, under the
		/// given provider; any mismatch throws FormatException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DateTime ParseDateExact(object text, object format, object provider)
		{
			return DateTime.ParseExact((string)text, (string)format, (IFormatProvider)provider);
		}

		/// <summary>
		/// Each part is cast to string first, so a non-string argument throws InvalidCastException,
		/// whereas ConcatThreeObjects would call its ToString; null parts add nothing in both.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThreeStrings(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThreeObjects(object first, object second, object third)
		{
			return string.Concat(first, second, third);
		}

		/// <summary>
		/// Path.GetFileName keeps the extension: for a path ending in \logs\run.txt it gives
		/// run.txt, GetFileNameWithoutExt gives run, and GetFileExtension gives .txt with its dot,
		/// or an empty string when there is none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileNameOnly(object path)
		{
			return Path.GetFileName((string)path);
		}

		/// <summary>
		/// Show opens the window modelessly and returns at once, without waiting for it to close.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ShowWindow(object window)
		{
			((Window)window).Show();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetWindowState(object window, WindowState state)
		{
			((Window)window).WindowState = state;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsTrayIconVisible(object notifyIcon)
		{
			return ((System.Windows.Forms.NotifyIcon)notifyIcon).Visible;
		}

		/// <summary>
		/// Close raises the window's Closing event, whose CancelEventArgs can be set through
		/// SetEventCancel to keep the window open.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CloseWindow(object window)
		{
			((Window)window).Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ExecuteQuery(object database, object query)
		{
			return ((SqliteDatabase)database).ExecuteQuery((string)query);
		}

		/// <summary>
		/// The returned row collection derives from InternalDataCollectionBase, which lets
		/// GetCollectionEnumerator accept it directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDataTableRows(object table)
		{
			return ((DataTable)table).Rows;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCollectionEnumerator(object collection)
		{
			return ((InternalDataCollectionBase)collection).GetEnumerator();
		}

		/// <summary>
		/// Current is only meaningful after AdvanceEnumerator has returned true; once it returns
		/// false, the walk is over.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEnumeratorCurrent(object enumerator)
		{
			return ((IEnumerator)enumerator).Current;
		}

		/// <summary>
		/// The name indexer throws ArgumentException for an unknown column and yields DBNull.Value,
		/// not null, for an empty cell.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDataRowValue(object row, object columnName)
		{
			return ((DataRow)row)[(string)columnName];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AdvanceEnumerator(object enumerator)
		{
			return ((IEnumerator)enumerator).MoveNext();
		}

		/// <summary>
		/// Throws InvalidCastException if the object does not implement IDisposable.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeObject(object disposable)
		{
			((IDisposable)disposable).Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetComboBoxText(object comboBox, object text)
		{
			((ComboBox)comboBox).Text = (string)text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTextBoxText(object textBox, object text)
		{
			((TextBox)textBox).Text = (string)text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsDateBefore(DateTime left, DateTime right)
		{
			return left < right;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCalendarDisplayDate(object calendar, DateTime date)
		{
			((Microsoft.Windows.Controls.Calendar)calendar).DisplayDate = date;
		}

		/// <summary>
		/// An index of -1 clears the selection, and GetSelectedIndex returns -1 when nothing is
		/// selected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSelectedIndex(object selector, int index)
		{
			((Selector)selector).SelectedIndex = index;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSelectedIndex(object selector)
		{
			return ((Selector)selector).SelectedIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearMonitors(object monitor)
		{
			((NetworkTrafficMonitor)monitor).ClearMonitors();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddMonitor(object monitor, object tracker)
		{
			((NetworkTrafficMonitor)monitor).AddMonitor((CounterTracker)tracker);
		}

		/// <summary>
		/// StackTrace is null for an exception object that was never thrown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetExceptionStackTrace(object exception)
		{
			return ((Exception)exception).StackTrace;
		}

		/// <summary>
		/// DateTime.Parse uses the current culture, so the same text can give different dates on
		/// differently configured systems; unparseable text throws FormatException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DateTime ParseDate(object text)
		{
			return DateTime.Parse((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearDictionary(object dictionary)
		{
			((Dictionary<string, string>)dictionary).Clear();
		}

		/// <summary>
		/// The string != operator compares contents ordinally and case-sensitively, and two nulls
		/// count as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsStringNotEqual(object left, object right)
		{
			return (string)left != (string)right;
		}

		/// <summary>
		/// Returns a snapshot array; ProcessName omits the .exe extension and throws
		/// InvalidOperationException for a process that has already exited.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetRunningProcesses()
		{
			return System.Diagnostics.Process.GetProcesses();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProcessName(object process)
		{
			return ((System.Diagnostics.Process)process).ProcessName;
		}

		/// <summary>
		/// ArrayList.Contains scans linearly using Equals, Add returns the new item's index, and
		/// Sort relies on each element's IComparable, so mixed element types throw
		/// InvalidOperationException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ListContains(object list, object item)
		{
			return ((ArrayList)list).Contains(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ListAdd(object list, object item)
		{
			return ((ArrayList)list).Add(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SortList(object list)
		{
			((ArrayList)list).Sort();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItemsControlItems(object itemsControl)
		{
			return ((ItemsControl)itemsControl).Items;
		}

		/// <summary>
		/// ItemCollection.Clear and Add throw InvalidOperationException while the owning control's
		/// ItemsSource is set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearItemCollection(object items)
		{
			((ItemCollection)items).Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int AddItemToCollection(object items, object item)
		{
			return ((ItemCollection)items).Add(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetListEnumerator(object list)
		{
			return ((ArrayList)list).GetEnumerator();
		}

		/// <summary>
		/// DownloadString blocks until the whole response has arrived and throws WebException on
		/// network or HTTP errors.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DownloadText(object webClient, object address)
		{
			return ((WebClient)webClient).DownloadString((string)address);
		}

		/// <summary>
		/// Regex.Split puts the text of any capturing groups into the result, and adjacent matches
		/// yield empty strings between them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitByRegex(object input, object pattern)
		{
			return Regex.Split((string)input, (string)pattern);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileVersionText(object versionInfo)
		{
			return ((FileVersionInfo)versionInfo).FileVersion;
		}

		/// <summary>
		/// Versions compare component by component from Major down; an undefined Build or Revision
		/// counts as below zero, so 1.2.0 is greater than 1.2.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsVersionGreater(object left, object right)
		{
			return (Version)left > (Version)right;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetContentControlContent(object control, object content)
		{
			((ContentControl)control).Content = content;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeAppSettings(object settings)
		{
			((Settings)settings).InitializeSettings();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTextBoxText(object textBox)
		{
			return ((TextBox)textBox).Text;
		}

		/// <summary>
		/// A null string throws NullReferenceException here rather than returning 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetStringLength(object text)
		{
			return ((string)text).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetElementEnabled(object element, bool enabled)
		{
			((UIElement)element).IsEnabled = enabled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMailMessageTo(object message)
		{
			return ((MailMessage)message).To;
		}

		/// <summary>
		/// MailAddressCollection.Add accepts a comma-separated list of addresses and throws
		/// FormatException on one it cannot parse.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddMailAddress(object addresses, object address)
		{
			((MailAddressCollection)addresses).Add((string)address);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMailSubject(object message, object subject)
		{
			((MailMessage)message).Subject = (string)subject;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMailFrom(object message, object from)
		{
			((MailMessage)message).From = (MailAddress)from;
		}

		/// <summary>
		/// Focus returns false when the element cannot take keyboard focus, for example when it is
		/// disabled or hidden.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool FocusElement(object element)
		{
			return ((UIElement)element).Focus();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStringArray(object parts)
		{
			return string.Concat((string[])parts);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMailBody(object message, object body)
		{
			((MailMessage)message).Body = (string)body;
		}

		/// <summary>
		/// The handler must be attached before SendMailAsync, because completion and failures are
		/// reported only through SendCompleted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddSendCompletedHandler(object client, object handler)
		{
			((SmtpClient)client).SendCompleted += (SendCompletedEventHandler)handler;
		}

		/// <summary>
		/// Setting UseDefaultCredentials replaces Credentials, with default network credentials
		/// when true and null when false, so this must run before SetSmtpCredentials or it discards
		/// them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSmtpDefaultCredentials(object client, bool useDefault)
		{
			((SmtpClient)client).UseDefaultCredentials = useDefault;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSmtpEnableSsl(object client, bool enableSsl)
		{
			((SmtpClient)client).EnableSsl = enableSsl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSmtpCredentials(object client, object credentials)
		{
			((SmtpClient)client).Credentials = (ICredentialsByHost)credentials;
		}

		/// <summary>
		/// SmtpClient rejects a port of zero or less with ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSmtpPort(object client, int port)
		{
			((SmtpClient)client).Port = port;
		}

		/// <summary>
		/// SendAsync returns immediately and throws InvalidOperationException while an earlier send
		/// on the same client is still running.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SendMailAsync(object client, object message, object userToken)
		{
			((SmtpClient)client).SendAsync((MailMessage)message, userToken);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GoToVisualState(object element, object stateName, bool useTransitions)
		{
			return ExtendedVisualStateManager.GoToElementState((FrameworkElement)element, (string)stateName, useTransitions);
		}

		/// <summary>
		/// float.Parse uses the current culture; null throws ArgumentNullException, and malformed
		/// text throws FormatException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static float ParseFloat(object text)
		{
			return float.Parse((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetEventCancel(object eventArgs, bool cancel)
		{
			((CancelEventArgs)eventArgs).Cancel = cancel;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetComboBoxText(object comboBox)
		{
			return ((ComboBox)comboBox).Text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCheckFileExists(object dialog, bool check)
		{
			((FileDialog)dialog).CheckFileExists = check;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCheckPathExists(object dialog, bool check)
		{
			((FileDialog)dialog).CheckPathExists = check;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMultiselect(object dialog, bool multiselect)
		{
			((OpenFileDialog)dialog).Multiselect = multiselect;
		}

		/// <summary>
		/// The filter is a list of description|pattern pairs joined by |, such as "Text
		/// files|*.txt|All files|*.*"; an unpaired entry throws ArgumentException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFileDialogFilter(object dialog, object filter)
		{
			((FileDialog)dialog).Filter = (string)filter;
		}

		/// <summary>
		/// FileName is an empty string when no file has been chosen.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileDialogFileName(object dialog)
		{
			return ((FileDialog)dialog).FileName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileNameWithoutExt(object path)
		{
			return Path.GetFileNameWithoutExtension((string)path);
		}

		/// <summary>
		/// An ObservableCollection&lt;Task&gt; passes this cast because it derives from
		/// Collection&lt;Task&gt;; MoveTask, however, needs the ObservableCollection itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetTaskCollectionCount(object tasks)
		{
			return ((Collection<Task>)tasks).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatFourStrings(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double ReadReceivedKilobytes(object tracker)
		{
			return ((CounterTracker)tracker).GetReceivedKilobytes();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double ReadSentKilobytes(object tracker)
		{
			return ((CounterTracker)tracker).GetSentKilobytes();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetElementVisibility(object element, Visibility visibility)
		{
			((UIElement)element).Visibility = visibility;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static WindowState GetWindowState(object window)
		{
			return ((Window)window).WindowState;
		}

		/// <summary>
		/// Regex.IsMatch succeeds on a match anywhere in the input unless the pattern is anchored
		/// with ^ and $.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MatchesRegexPattern(object input, object pattern)
		{
			return Regex.IsMatch((string)input, (string)pattern);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearTextBox(object textBox)
		{
			((TextBox)textBox).Clear();
		}

		/// <summary>
		/// The cast is to TextBoxBase, so a RichTextBox is accepted here as well as a TextBox.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SelectAllText(object textBox)
		{
			((TextBoxBase)textBox).SelectAll();
		}

		/// <summary>
		/// Convert.ToDateTime returns DateTime.MinValue for null, parses strings under the current
		/// culture and throws InvalidCastException for DBNull.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DateTime ConvertToDateTime(object value)
		{
			return Convert.ToDateTime(value);
		}

		/// <summary>
		/// Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; values outside
		/// int's range throw OverflowException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int RoundDoubleToInt(double value)
		{
			return Convert.ToInt32(value);
		}

		/// <summary>
		/// Hands the text to the validator's SetLicenseText; its verdict is read separately through
		/// CheckTextHandlerState, which calls IsLicenseValid.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplyTextToHandler(object validator, object text)
		{
			((LicenseValidator)validator).SetLicenseText((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileExtension(object path)
		{
			return Path.GetExtension((string)path);
		}

		/// <summary>
		/// Each Task setter casts its value to string, so a non-string argument throws
		/// InvalidCastException instead of being converted; SetTaskMinutes takes an int directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTaskModule(object task, object module)
		{
			((Task)task).Module = (string)module;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTaskFirstValue(object task, object value)
		{
			((Task)task).FirstValue = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTaskSecondValue(object task, object value)
		{
			((Task)task).SecondValue = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTaskThirdValue(object task, object value)
		{
			((Task)task).ThirdValue = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTaskMinutes(object task, int value)
		{
			((Task)task).Minutes = value;
		}

		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RemoveTaskAt(object tasks, int index)
		{
			((Collection<Task>)tasks).RemoveAt(index);
		}

		/// <summary>
		/// Move raises a single Move change notification rather than a remove followed by an add;
		/// both indexes must be within range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void MoveTask(object tasks, int oldIndex, int newIndex)
		{
			((ObservableCollection<Task>)tasks).Move(oldIndex, newIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckTextHandlerState(object validator)
		{
			return ((LicenseValidator)validator).IsLicenseValid();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetOsVersion()
		{
			return Environment.OSVersion;
		}

		/// <summary>
		/// The Version read here can be compared against another through IsVersionGreater.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetOsVersionNumber(object operatingSystem)
		{
			return ((OperatingSystem)operatingSystem).Version;
		}
	}
}
