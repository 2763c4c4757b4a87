using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Logging
{
	/// <summary>
	/// Класс для логгирования действий и ошибок программы.
	/// </summary>
	[SuppressMessage( "ReSharper", "LocalizableElement" )]
	internal class Logger
	{
		/// <summary>
		/// Флаг, отображающий нужно ли проводить запись лога.
		/// </summary>
		private static bool _logging = true;

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="Logger"/>.
		/// </summary>
		public Logger()
		{
		}

		/// <summary>
		/// Получить путь к файлу лога.
		/// </summary>
		public static string GetLogFilePath()
		{
			// The "portable" marker file is looked for in the program's base directory, not the
			// current working directory.
			string result = AppDomain.CurrentDomain.BaseDirectory;

			// In portable mode the log sits beside the marker, in the program folder.
			if ( File.Exists( result + "\\portable" ) )
				return Path.Combine( result, "log.txt" );

			return
				Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) +
				"\\Galnelia Systems\\Shutdown Timer\\log.txt";
		}

		/// <summary>
		/// Записывает в лог не ошибку.
		/// </summary>
		/// <param name="message">Сообщение.</param>
		public static void LogMessage( object message )
		{
			// Every Log method returns here while _logging is false.
			if ( _logging == false )
				return;

			// Each call opens, appends and closes the file, so lines are not buffered between
			// calls; a missing folder or locked file throws to the caller.
			using ( StreamWriter writer = File.AppendText( GetLogFilePath() ) ) {
				// "{0:G}" formats with the current culture, so the timestamp layout differs
				// between machines; a period is always appended after the message.
				string line = string.Format( "{0:G}: {1}.", DateTime.Now, message );

				writer.WriteLine( line );
			}
		}

		/// <summary>
		/// Записывает в лог ошибку.
		/// </summary>
		/// <param name="error">Сообщение.</param>
		public static void LogError( object error )
		{
			if ( _logging == false )
				return;

			using ( StreamWriter writer = File.AppendText( GetLogFilePath() ) ) {
				string message = string.Format( "{0:G}: {1}.", DateTime.Now, "Error: " + error );

				writer.WriteLine( message );
			}
		}

		/// <summary>
		/// Записывает в лог критическую ошибку.
		/// </summary>
		/// <param name="critical">Сообщение.</param>
		public static void LogFatal( object critical )
		{
			if ( _logging == false )
				return;

			using ( StreamWriter writer = File.AppendText( GetLogFilePath() ) ) {
				string message = string.Format( "{0:G}: {1}.", DateTime.Now, "Fatal: " + critical );

				writer.WriteLine( message );
			}
		}

		/// <summary>
		/// Записывает в лог предупреждение.
		/// </summary>
		/// <param name="warning">Сообщение.</param>
		public static void LogNotice( object warning )
		{
			if ( _logging == false )
				return;

			using ( StreamWriter writer = File.AppendText( GetLogFilePath() ) ) {
				string message = string.Format( "{0:G}: {1}.", DateTime.Now, "Notice: " + warning );

				writer.WriteLine( message );
			}
		}
	}
}
