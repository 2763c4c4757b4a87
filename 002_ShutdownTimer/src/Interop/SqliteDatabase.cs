/*
 * Wraps one SQLite database file behind string-based helpers. Configure builds the single shared
 * connection. Each query or command method opens that connection, runs one statement and closes it
 * again in a finally block. Reads come back as a DataTable or a scalar string. Update and
 * InsertRow build parameterized statements, pass them to the private ExecuteCommand overload and
 * report failure as false instead of throwing. Configure must be called before any other method,
 * because until then the connection field is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Interop
{
    internal class SqliteDatabase
    {
        private string connectionString;
        private SQLiteConnection connection;

        public void Configure(string databasePath)
        {
            // For example, databasePath app.db gives the connection string Data Source=app.db; the
            // connection is only created here, not opened.
            this.connectionString = string.Format("Data Source={0}", databasePath);
            this.connection = new SQLiteConnection(this.connectionString);
        }

        public DataTable ExecuteQuery(string query)
        {
            DataTable dataTable = new DataTable();
            try
            {
                this.connection.Open();
                SQLiteCommand command = new SQLiteCommand(this.connection);
                command.CommandText = query;
                SQLiteDataReader reader = command.ExecuteReader();
                dataTable.Load(reader);
                reader.Close();
            }
            catch (Exception ex)
            {
                // Only the message of the original error reaches the caller; its exception type
                // and stack trace are not carried over.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the shared connection is closed before the
                // next method opens it again.
                this.connection.Close();
            }
            return dataTable;
        }

        public int ExecuteCommand(string commandText)
        {
            return this.ExecuteCommand(commandText, null);
        }

        private int ExecuteCommand(string commandText, Dictionary<string, string> parameters)
        {
            try
            {
                this.connection.Open();
                SQLiteCommand command = new SQLiteCommand(this.connection);
                command.CommandText = commandText;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, string> parameter in parameters)
                    {
                        // A null value is bound as an empty string rather than as SQL NULL.
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? "");
                    }
                }
                return command.ExecuteNonQuery();
            }
            finally
            {
                this.connection.Close();
            }
        }

        public string QueryScalar(string query)
        {
            object value;
            try
            {
                this.connection.Open();
                SQLiteCommand command = new SQLiteCommand(this.connection);
                command.CommandText = query;
                value = command.ExecuteScalar();
            }
            finally
            {
                this.connection.Close();
            }
            // ExecuteScalar gives null when the query returns no rows, and that case is reported
            // as an empty string.
            if (value != null)
            {
                return value.ToString();
            }
            return "";
        }

        public bool Update(string tableName, Dictionary<string, string> data, string where)
        {
            string setList = "";
            bool result = true;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            if (data.Count >= 1)
            {
                foreach (KeyValuePair<string, string> keyValuePair in data)
                {
                    // Names follow the running count, so data name=x, age=3 yields @p0 and @p1 and
                    // the set list " name = @p0, age = @p1," before the trailing comma is cut.
                    string parameterName = "@p" + parameters.Count;
                    setList += string.Format(" {0} = {1},", keyValuePair.Key, parameterName);
                    parameters.Add(parameterName, keyValuePair.Value);
                }
                setList = setList.Substring(0, setList.Length - 1);
            }
            try
            {
                // Table name, column names and the where clause go into the text as given, and
                // only the values are parameters. Any exception from the command becomes a false
                // result.
                this.ExecuteCommand(string.Format("update {0} set {1} where {2};", tableName, setList, where), parameters);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public bool DeleteRows(string tableName, string where)
        {
            bool result = true;
            try
            {
                this.ExecuteCommand(string.Format("delete from {0} where {1};", tableName, where));
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public bool InsertRow(string tableName, Dictionary<string, string> data)
        {
            string columns = "";
            string values = "";
            bool result = true;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> keyValuePair in data)
            {
                string parameterName = "@p" + parameters.Count;
                columns += string.Format(" {0},", keyValuePair.Key);
                values += string.Format(" {0},", parameterName);
                parameters.Add(parameterName, keyValuePair.Value);
            }
            // With an empty dictionary both strings are empty, so Substring throws here, outside
            // the try block, and the caller gets an exception instead of false.
            columns = columns.Substring(0, columns.Length - 1);
            values = values.Substring(0, values.Length - 1);
            try
            {
                this.ExecuteCommand(string.Format("INSERT INTO {0}({1}) values({2});", tableName, columns, values), parameters);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
