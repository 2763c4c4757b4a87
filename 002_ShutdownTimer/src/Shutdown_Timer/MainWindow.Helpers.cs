/*
 * Wraps framework calls as static methods that mostly take and return object and cast inside, so
 * passing the wrong type throws InvalidCastException at the cast. The wrappers fall into groups:
 * localized strings and message boxes, dispatcher and BackgroundWorker control, string and time
 * arithmetic, Task field reads, the tray icon, the database, and processor facts read from WMI.
 * The worker wrappers rely on a call order: enable cancellation and attach DoWork handlers before
 * starting, and cancel only after cancellation is enabled.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Configuration;
using Interop;
using Shutdown_Timer.LocalResources;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// Parameterless void callback that the other partial files wrap around status methods such
        /// as ShowUpToDateStatus and pass to Dispatcher.Invoke, so Invoke returns null for it.
        /// </summary>
        internal delegate void UiAction();

        private UiAction ErrorHandler;

        /// <summary>
        /// The texts the static validators show; set by RegisterResourceManager.
        /// </summary>
        private static ResourceManager _LangM;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RegisterResourceManager(object name, object manager, bool replace)
        {
            // A null manager is stored as null, and any object that is not a ResourceManager
            // throws here.
            _LangM = (ResourceManager)manager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ResourceManager GetLangResourceManager()
        {
            // Every localized lookup in the partial class, such as codeLicenseWarning1 or
            // codeFeedbackDetail1, passes this manager to GetResourceString.
            return LangResources.ResourceManager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetResourceString(object manager, object name)
        {
            // GetString picks the entry for the current UI culture and returns null for an unknown
            // key instead of throwing.
            return ((ResourceManager)manager).GetString((string)name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ShowMessageBox(object text, object caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The MessageBoxResult comes back boxed, so a caller must compare it to a value such
            // as MessageBoxResult.Yes after unboxing.
            return MessageBox.Show((string)text, (string)caption, button, image);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ShowMessage(object text)
        {
            return MessageBox.Show((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StartProcess(object fileName)
        {
            return System.Diagnostics.Process.Start((string)fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDispatcher(object element)
        {
            return ((DispatcherObject)element).Dispatcher;
        }

        /// <summary>
        /// args must be an object[] matching the delegate's parameters; for a UiAction that is an
        /// empty array, as the callers pass with new object[0].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object InvokeOnDispatcher(object dispatcher, object method, object args)
        {
            // Invoke blocks until the UI thread has run the method.
            return ((Dispatcher)dispatcher).Invoke((Delegate)method, (object[])args);
        }

        /// <summary>
        /// Must be set to true before CancelWorker runs, because BackgroundWorker.CancelAsync
        /// throws InvalidOperationException on a worker that does not support cancellation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWorkerSupportsCancellation(object worker, bool supports)
        {
            ((BackgroundWorker)worker).WorkerSupportsCancellation = supports;
        }

        /// <summary>
        /// Becomes true only after CancelWorker; the worker does not stop by itself, so the DoWork
        /// handler has to poll this and return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsWorkerCancellationPending(object worker)
        {
            return ((BackgroundWorker)worker).CancellationPending;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CancelWorker(object worker)
        {
            ((BackgroundWorker)worker).CancelAsync();
        }

        /// <summary>
        /// Handlers have to be attached before StartWorker, and RunWorkerAsync throws
        /// InvalidOperationException if the worker is still busy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddDoWorkHandler(object worker, object handler)
        {
            ((BackgroundWorker)worker).DoWork += (DoWorkEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartWorker(object worker)
        {
            ((BackgroundWorker)worker).RunWorkerAsync();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SleepThread(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AreStringsEqual(object left, object right)
        {
            // Compares by value, ordinal and case-sensitive; two nulls are equal, but null and an
            // empty string are not.
            return (string)left == (string)right;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object parts)
        {
            // Null elements become empty text, so {"Name: ", null, 5} gives "Name: 5".
            return string.Concat((object[])parts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAlwaysTrue()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAlwaysFalse()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTaskModule(object task)
        {
            // These readers return what the add handlers stored: an Idle task has Module "Idle",
            // the idle time text in FirstValue and Minutes 0, while a CPU Usage task keeps the
            // chosen condition in FirstValue.
            return ((Task)task).Module;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTaskFirstValue(object task)
        {
            return ((Task)task).FirstValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTaskMinutes(object task)
        {
            return ((Task)task).Minutes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan CreateTimeSpanFromMinutes(double minutes)
        {
            // Fractions are kept, so 1.5 gives one minute thirty seconds.
            return TimeSpan.FromMinutes(minutes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double RoundUpToWholeNumber(double value)
        {
            // Rounds toward positive infinity: 2.1 gives 3, 3.0 stays 3, and -2.5 gives -2.
            return Math.Ceiling(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNotifyIconVisible(object notifyIcon, bool visible)
        {
            ((System.Windows.Forms.NotifyIcon)notifyIcon).Visible = visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddNotifyIconDoubleClickHandler(object notifyIcon, object handler)
        {
            ((System.Windows.Forms.NotifyIcon)notifyIcon).MouseDoubleClick += (System.Windows.Forms.MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConfigureDatabase(object database, object path)
        {
            ((SqliteDatabase)database).Configure((string)path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object QueryScalar(object database, object query)
        {
            return ((SqliteDatabase)database).QueryScalar((string)query);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadMonitors(object monitor)
        {
            return ((NetworkTrafficMonitor)monitor).Monitors;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadCpuName()
        {
            return ReadProcessorProperty("Name");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCpuClockSpeed()
        {
            // Convert.ToInt32 turns a null result into 0, so when the processor query finds
            // nothing, this reader and the count readers below return 0 instead of throwing.
            return Convert.ToInt32(ReadProcessorProperty("CurrentClockSpeed"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCpuDataWidth()
        {
            return Convert.ToInt32(ReadProcessorProperty("DataWidth"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadLogicalProcessorCount()
        {
            return Convert.ToInt32(ReadProcessorProperty("NumberOfLogicalProcessors"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCpuCoreCount()
        {
            return Convert.ToInt32(ReadProcessorProperty("NumberOfCores"));
        }

        /// <summary>
        /// Reads one property of the first processor from WMI's Win32_Processor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadProcessorProperty(object name)
        {
            // The property name is pasted straight into the WQL text, so "NumberOfCores" becomes
            // "SELECT NumberOfCores FROM Win32_Processor"; the using block disposes the searcher
            // even when the loop returns early.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + (string)name + " FROM Win32_Processor"))
            {
                foreach (ManagementObject processor in searcher.Get())
                {
                    // Returning inside the loop gives the first processor's value only, so on a
                    // machine with several processors the rest are not read.
                    return processor[(string)name];
                }
            }
            // Reached only when the query yields no processor objects.
            return null;
        }
    }
}
