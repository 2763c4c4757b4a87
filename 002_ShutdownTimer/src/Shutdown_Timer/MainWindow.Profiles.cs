/*
 * Saves the current task list under the profile picked in the combo box, first deleting that
 * profile's stored rows in the Profiles table and then inserting one row per task; two small
 * handlers switch the date text box on and off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Shutdown_Timer
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : IDataReceiver
  {
    private void SaveProfiles(object sender, RoutedEventArgs e)
    {
      string selectSql = null;
      DataTable dataTable = null;
      string tempProfile = null;
      string selectedProfile = comboProfileList.Text;

      // The combo text is matched against three fixed labels, and each label gives the profile
      // number used both for the delete filter and for the Profile column of new rows.
      if (selectedProfile == "Profile 1")
      {
        selectSql = "SELECT * FROM Profiles WHERE Profile = \"1\"";
        dataTable = Database.ExecuteQuery(selectSql);
        tempProfile = "1";
      }
      else if (selectedProfile == "Profile 2")
      {
        selectSql = "SELECT * FROM Profiles WHERE Profile = \"2\"";
        dataTable = Database.ExecuteQuery(selectSql);
        tempProfile = "2";
      }
      else if (selectedProfile == "Profile 3")
      {
        selectSql = "SELECT * FROM Profiles WHERE Profile = \"3\"";
        dataTable = Database.ExecuteQuery(selectSql);
        tempProfile = "3";
      }

      Database.ExecuteQuery(selectSql);

      try
      {
        // The delete runs inside this loop, so it happens only when the profile already has rows;
        // its filter removes all of that profile's rows.
        foreach (DataRow row in dataTable.Rows)
        {
          Database.DeleteRows("Profiles", string.Format("Profile = {0}", tempProfile));
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }

      var activeData = new Dictionary<string, string>();

      try
      {
        // One dictionary is reused for every task, so Clear after each insert is required, because
        // Add throws on a key that is already present.
        foreach (Task item in tasks)
        {
          activeData.Add("Minutes", item.Minutes.ToString());
          activeData.Add("FirstVal", item.FirstValue);
          activeData.Add("SecondVal", item.SecondValue);
          activeData.Add("ThirdVal", item.ThirdValue);
          activeData.Add("Module", item.Module);
          activeData.Add("Profile", tempProfile);
          Database.InsertRow("Profiles", activeData);
          activeData.Clear();
        }

        // The confirmation is shown only if every insert succeeded; on an exception its message is
        // shown instead, and rows inserted before the failure stay in the table.
        MessageBox.Show(comboProfileList.Text + " has been Saved!", "", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Event handlers that switch the date text box on or off.
    /// </summary>
    private void EnableDateInput(object sender, RoutedEventArgs e)
    {
      textDate.IsEnabled = true;
    }

    private void DisableDateInput(object sender, RoutedEventArgs e)
    {
      textDate.IsEnabled = false;
    }
  }
}
