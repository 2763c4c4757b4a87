/*
 * Saves the window's current options to the Global table, and holds two checks: one for whether an
 * input parses as a date, one for whether a named process is running. PushSettingsUpdate runs one
 * Read method per option group on the window's dispatcher, each filling fields of a shared
 * UpdateContext. It then passes each value to SaveGlobalSetting, which updates the row for one
 * module and key through a single reused dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SQLite;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Win32;
using Windows = System.Windows.Forms;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// True when ParseDate returns, false only when it throws FormatException; any other
        /// exception from ParseDate reaches the caller.
        /// </summary>
        private static bool IsValidDate(object input)
        {
            try
            {
                ParseDate(input);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless rememberOptions is set. Each group's fields are saved right after
        /// RunOnUi returns, so that call must finish the read before returning.
        /// </summary>
        private void PushSettingsUpdate()
        {
            UpdateContext context = new UpdateContext();
            context.Owner = this;
            if (!rememberOptions)
            {
                return;
            }
            // One dictionary serves every update. Dictionary.Add throws on a key already present,
            // so each write expects it empty, and ClearDictionary follows every Update.
            context.data = new Dictionary<string, string>();

            // Unlike SaveGlobalSetting, the Action row is matched by key alone and is updated even
            // if ReadAction supplies no value.
            context.data.Add("module", "System");
            context.data.Add("key", "Action");
            RunOnUi(new UiAction(context.ReadAction));
            Database.Update("Global", context.data, "key = \"Action\"");
            ClearDictionary(context.data);

            context.webpageData = null;
            RunOnUi(new UiAction(context.ReadWebPage));
            if (IsStringNotEqual(context.webpageData, "http://"))
            {
                SaveGlobalSetting(context.data, "System", "Webpage", context.webpageData);
            }

            // Fields are reset to null before each read, so a value left over from an earlier call
            // is never saved again. Anything still null is skipped by SaveGlobalSetting.
            context.fileLoc = null;
            context.fileArg = null;
            RunOnUi(new UiAction(context.ReadOpenFile));
            SaveGlobalSetting(context.data, "System", "OpenFileLoc", context.fileLoc);
            SaveGlobalSetting(context.data, "System", "OpenFileArgs", context.fileArg);

            context.dateData = null;
            context.timeData = null;
            context.ignoreData = null;
            RunOnUi(new UiAction(context.ReadDate));
            SaveGlobalSetting(context.data, "Date", "Date", context.dateData);
            SaveGlobalSetting(context.data, "Date", "Ignore", context.ignoreData);
            SaveGlobalSetting(context.data, "Date", "Time", context.timeData);

            context.CPUUC = null;
            context.CPUUL = null;
            context.CPUUD = null;
            RunOnUi(new UiAction(context.ReadCpuUsage));
            SaveGlobalSetting(context.data, "CPU Usage", "Condition", context.CPUUC);
            SaveGlobalSetting(context.data, "CPU Usage", "Load", context.CPUUL);
            SaveGlobalSetting(context.data, "CPU Usage", "Duration", context.CPUUD);

            context.memc = null;
            context.mema = null;
            context.memd = null;
            RunOnUi(new UiAction(context.ReadMemory));
            SaveGlobalSetting(context.data, "Memory", "Condition", context.memc);
            SaveGlobalSetting(context.data, "Memory", "Available", context.mema);
            SaveGlobalSetting(context.data, "Memory", "Duration", context.memd);

            context.cputC = null;
            context.cputT = null;
            context.cputD = null;
            RunOnUi(new UiAction(context.ReadCpuTemp));
            SaveGlobalSetting(context.data, "CPU Temp", "Condition", context.cputC);
            SaveGlobalSetting(context.data, "CPU Temp", "Temp", context.cputT);
            SaveGlobalSetting(context.data, "CPU Temp", "Duration", context.cputD);

            context.netC = null;
            context.netChoice = null;
            context.netS = null;
            context.netD = null;
            RunOnUi(new UiAction(context.ReadNetwork));
            SaveGlobalSetting(context.data, "Network", "Condition", context.netC);
            SaveGlobalSetting(context.data, "Network", "Stream", context.netChoice);
            SaveGlobalSetting(context.data, "Network", "Speed", context.netS);
            SaveGlobalSetting(context.data, "Network", "Duration", context.netD);

            context.procP = null;
            context.procC = null;
            context.procD = null;
            RunOnUi(new UiAction(context.ReadProcess));
            SaveGlobalSetting(context.data, "Process", "Process", context.procP);
            SaveGlobalSetting(context.data, "Process", "Condition", context.procC);
            SaveGlobalSetting(context.data, "Process", "Duration", context.procD);

            context.gMin = null;
            RunOnUi(new UiAction(context.ReadGlobalMinutes));
            SaveGlobalSetting(context.data, "System", "GlobalMinutes", context.gMin);
        }

        private void RunOnUi(UiAction action)
        {
            // The action is handed to this window's dispatcher with an empty argument array.
            InvokeOnDispatcher(GetDispatcher(this), action, new object[0]);
        }

        private void SaveGlobalSetting(Dictionary<string, string> data, string module, string key, string value)
        {
            // A null or empty value writes nothing, leaving the stored row for that module and key
            // unchanged.
            if (IsNullOrEmptyString(value))
            {
                return;
            }
            data.Add("module", module);
            data.Add("key", key);
            data.Add("value", value);
            // Rows are matched by module and key, since keys such as Condition and Duration stand
            // in several modules.
            Database.Update("Global", data, "module = \"" + module + "\" and key = \"" + key + "\"");
            ClearDictionary(data);
        }

        /// <summary>
        /// The object is cast to string, so any other type throws InvalidCastException. Any stops
        /// at the first process the filter matches and returns false when no process matches.
        /// </summary>
        private static bool IsProcessRunning(object processName)
        {
            ProcessFilter filter = new ProcessFilter();
            filter.name = (string)processName;
            return ((IEnumerable<System.Diagnostics.Process>)GetRunningProcesses()).Any(filter.Matches);
        }
    }
}
