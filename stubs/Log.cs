// Stand-in for the maker's Alnotor.Warehouse library, which can't be had: only the members that
// src/ calls.
using System;
using System.IO;

namespace Alnotor.Warehouse
{
	/// <summary>
	/// Appends a line per message to the file given to Initialize.
	/// </summary>
	public static class Log
	{
		static string path;

		public static void Initialize(string path)
		{
			Log.path = path;
		}

		public static void Write(string message)
		{
			Write(message, null);
		}

		public static void Write(string message, Exception ex)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
			if (ex != null)
				line += " " + ex.Message;
			File.AppendAllText(path, line + Environment.NewLine);
		}
	}
}
