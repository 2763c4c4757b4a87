/*
 * Lets the user build and load a list of monitoring tasks, each stored in the shared tasks
 * collection as a Task with a Module label, up to three string values and a number of minutes.
 * Each add handler first calls CheckTextHandlerState(Watcher), then checks the input, then appends
 * the Task. After a successful add, the handler switches LayoutRoot to the TaskBoxOpen visual
 * state and sets isTaskBoxOpen. BrowseFileClick saves a path in currentFileName, and
 * AddProcessTaskClick reads it. LoadTask replaces the whole list with the rows saved for a profile
 * in the Profiles table.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// Adds a "Network Usage" task in which the choice, the condition and the threshold stay as
        /// text, and only Minutes is converted to a number. The adapter name must not be empty, but
        /// it is only checked here and is not copied into the task.
        /// </summary>
        private void AddNetworkTaskClick(object sender, RoutedEventArgs e)
        {
            // When CheckTextHandlerState(Watcher) returns false, the localized codeLicenseWarning1
            // text is shown and the license dialog opens modally. The handler then returns without
            // adding anything, whatever the dialog changes, so the user must click Add again.
            if (!CheckTextHandlerState(Watcher))
            {
                MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1") as string, "", MessageBoxButton.OK, MessageBoxImage.Information);
                license.ShowDialog();
                return;
            }

            //Check for proper input.
            if (comboAdapters.Text == string.Empty)
            {
                MessageBox.Show("Please Select a Network Adapter before Adding the task.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                comboAdapters.IsDropDownOpen = true;
                return;
            }

            if (!IsValidNumber(textNetworkValue.Text) || !IsValidNumber(textNetworkMinutes.Text))
            {
                MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Convert.ToInt32 can still throw, for example on a number too large for an int.
                // The catch shows the message, and the panel state and isTaskBoxOpen stay unchanged.
                tasks.Add(new Task()
                {
                    Module = "Network Usage",
                    FirstValue = comboNetworkChoice.Text,
                    SecondValue = comboNetworkCondition.Text,
                    ThirdValue = textNetworkValue.Text,
                    Minutes = Convert.ToInt32(textNetworkMinutes.Text)
                });
                VisualStateManager.GoToElementState(LayoutRoot, "TaskBoxOpen", true);
                isTaskBoxOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the combo shows "Other..", FirstValue takes the path that BrowseFileClick saved in
        /// currentFileName instead of the combo text. ThirdValue is null because a process task
        /// carries only a name and a condition.
        /// </summary>
        private void AddProcessTaskClick(object sender, RoutedEventArgs e)
        {
            if (!CheckTextHandlerState(Watcher))
            {
                MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1") as string, "", MessageBoxButton.OK, MessageBoxImage.Information);
                license.ShowDialog();
                return;
            }

            //Check for proper input.
            if (comboProcess.Text == string.Empty)
            {
                MessageBox.Show("Please Select a Process before Adding the task.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                comboProcess.IsDropDownOpen = true;
                return;
            }

            if (!IsValidNumber(textProcessMinutes.Text))
            {
                MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                tasks.Add(new Task()
                {
                    Module = "Process",
                    FirstValue = comboProcess.Text == "Other.." ? currentFileName : comboProcess.Text,
                    SecondValue = comboProcessCondition.Text,
                    ThirdValue = null,
                    Minutes = Convert.ToInt32(textProcessMinutes.Text)
                });
                // The state change and the flag come after tasks.Add, so they run only if the
                // minutes converted without throwing.
                VisualStateManager.GoToElementState(LayoutRoot, "TaskBoxOpen", true);
                isTaskBoxOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void AddCpuTempTaskClick(object sender, RoutedEventArgs e)
        {
            if (!CheckTextHandlerState(Watcher))
            {
                MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1") as string, "", MessageBoxButton.OK, MessageBoxImage.Information);
                license.ShowDialog();
                return;
            }

            // The temperature comes from txtCPUTempValue when SelectedIndex is 1, or from
            // cpuTempMonitor.GetTjMax() when the text is "TJMax". Any other selection leaves the
            // empty string, which is then checked by IsValidNumber.
            string temperature = "";
            if (textCPUTValue.SelectedIndex == 1)
            {
                temperature = txtCPUTempValue.Text;
            }
            else if (textCPUTValue.Text == "TJMax")
            {
                // The TjMax is read once, when the task is added, and is stored as a fixed number
                // in the task.
                temperature = cpuTempMonitor.GetTjMax().ToString();
            }

            //Check for proper input.
            if (!IsValidNumber(txtCPUTMinutes.Text) || !IsValidNumber(temperature))
            {
                MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Start the task.
            try
            {
                // Here FirstValue holds the condition and SecondValue the temperature, while a
                // network task keeps its condition in SecondValue. Code that reads tasks must
                // follow the field layout of each Module.
                tasks.Add(new Task()
                {
                    Module = "CPU Temperature",
                    FirstValue = comboCPUTCondition.Text,
                    SecondValue = temperature,
                    ThirdValue = null,
                    Minutes = Convert.ToInt32(txtCPUTMinutes.Text)
                });
                VisualStateManager.GoToElementState(LayoutRoot, "TaskBoxOpen", true);
                isTaskBoxOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A memory task needs no selection. Only the threshold and the minutes must pass
        /// IsValidNumber before the conversion.
        /// </summary>
        private void AddMemoryTaskClick(object sender, RoutedEventArgs e)
        {
            if (!CheckTextHandlerState(Watcher))
            {
                MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeLicenseWarning1") as string, "", MessageBoxButton.OK, MessageBoxImage.Information);
                license.ShowDialog();
                return;
            }

            //Check for proper input.
            if (!IsValidNumber(textMemValue.Text) || !IsValidNumber(textMemMinutes.Text))
            {
                MessageBox.Show("Please enter a proper whole number", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Begin task.
            try
            {
                tasks.Add(new Task()
                {
                    Module = "Memory Usage",
                    FirstValue = comboMemCondition.Text,
                    SecondValue = textMemValue.Text,
                    ThirdValue = null,
                    Minutes = Convert.ToInt32(textMemMinutes.Text)
                });
                VisualStateManager.GoToElementState(LayoutRoot, "TaskBoxOpen", true);
                isTaskBoxOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowTjMaxInfo(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("The TJMax is the max 'Junction Temperature'. This setting is automatically set on your specific Processor Model, it is the max temperature of the processor before it automatically slows down or halts to save the system. ", "", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BrowseFileClick(object sender, RoutedEventArgs e)
        {
            //OpenFileDialog box to browse.
            OpenFileDialog ofd = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };

            var result = ofd.ShowDialog();
            // ShowDialog returns a nullable bool, and a null result counts as a cancel. The path
            // fields therefore change only when the user confirms a file.
            if (result != null ? result.Value : false)
            {
                // currentFileName is the value that AddProcessTaskClick stores, and the text box
                // only displays it.
                currentFileName = ofd.FileName;
                textOpenFilePath.Text = ofd.FileName;
            }
        }

        private void ExpandProfilesClick(object sender, RoutedEventArgs e)
        {
            // Works as a pair with CollapseProfilesClick, which sets the expander back to its
            // narrower width.
            expanderProfiles.Width = 99.51;
        }

        private void CollapseProfilesClick(object sender, RoutedEventArgs e)
        {
            expanderProfiles.Width = 24.0;
        }

        /// <summary>
        /// Fills the task list from one saved profile. showAlerts hides only the success message;
        /// the empty-profile message and the error box still appear.
        /// </summary>
        public void LoadTask(string val, bool showAlerts)
        {
            string query;

            // The list is cleared first. An empty profile therefore leaves it empty, and a row
            // that fails leaves it partly filled, instead of keeping the earlier tasks.
            tasks.Clear();

            //Get the right query result for the loaded profile.
            switch (val)
            {
                case "Profile 1":
                    query = "SELECT * FROM Profiles WHERE Profile = \"1\"";
                    break;
                case "Profile 2":
                    query = "SELECT * FROM Profiles WHERE Profile = \"2\"";
                    break;
                case "Profile 3":
                    query = "SELECT * FROM Profiles WHERE Profile = \"3\"";
                    break;

                // Any other label, including an empty one, loads profile 1; for example "Profile
                // 4" builds the same query as "Profile 1".
                default:
                    query = "SELECT * FROM Profiles WHERE Profile = \"1\"";
                    break;
            }
            // The query and the DataTable cast run outside the try, so an exception from them is
            // not caught in this method.
            DataTable test = (DataTable)ExecuteQuery(Database, query);

            try
            {
                //Add the tasks from the Profile.
                if (test.Rows.Count > 0)
                {
                    foreach (DataRow row in test.Rows)
                    {
                        // With "as string", a DBNull or a value that is not a string becomes null
                        // instead of throwing.
                        string module = row["Module"] as string, firstValue = row["FirstVal"] as string, condition = row["SecondVal"] as string, extraValues = row["ThirdVal"] as string;
                        // Only a value boxed exactly as int is kept; for example a DBNull or a
                        // long in this column gives 0 minutes.
                        var minutes = row["Minutes"] is int ? (int)row["Minutes"] : 0;

                        //Add to the Task Manager.
                        tasks.Add(new Task()
                        {
                            FirstValue = firstValue,
                            Minutes = minutes,
                            Module = module,
                            SecondValue = condition,
                            ThirdValue = extraValues
                        });
                    }

                    if (showAlerts)
                    {
                        // The message names comboProfileList.Text, not val, so a call with a
                        // different label still names the profile selected in the combo.
                        MessageBox.Show(comboProfileList.Text + " has been loaded!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("Cannot load profile as there is no task data saved.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // This catch shows the stack trace rather than the message, and tasks added before
                // the failing row stay in the list.
                MessageBox.Show(ex.StackTrace);
            }
        }

        private void LoadSelectedProfileClick(object sender, RoutedEventArgs e)
        {
            // Loads the profile whose label the combo currently shows, with the success message
            // turned on.
            LoadTask(comboProfileList.Text, true);
        }
    }
}
