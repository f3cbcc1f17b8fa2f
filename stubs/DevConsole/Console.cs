// Stand-in for the DevConsole in-game developer console asset: commands are registered by name and run from typed lines, output goes to standard output. Written for this project from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevConsole
{
	/// <summary>The shapes of method a console command runs.</summary>
	public class Command
	{
		public delegate void NoArgs();
		public delegate void OneStringArg(string arg);
	}

	/// <summary>
	/// The console: holds the added commands (names match ignoring case; adding a name again
	/// replaces the earlier command) and prints its log lines to standard output.
	/// </summary>
	public static class Console
	{
		private static readonly Dictionary<string, Delegate> commands = new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);

		public static void AddCommand(string name, Command.NoArgs method) { commands[name] = method; }
		public static void AddCommand(string name, Command.OneStringArg method) { commands[name] = method; }

		public static void Log(string message) { System.Console.WriteLine(message); }
		public static void Log(string message, Color color) { System.Console.WriteLine(message); }

		/// <summary>
		/// Runs a typed line: the first word names the command, the rest (possibly empty) is its one
		/// string argument; a command without arguments ignores it. Logs "Command not found: X" when
		/// no command has that name, or what a failing command threw.
		/// </summary>
		public static void ExecuteLine(string line)
		{
			int split = line.IndexOf(' ');
			string name = split < 0 ? line : line.Substring(0, split);
			Delegate method;
			if (!commands.TryGetValue(name, out method))
			{
				Log("Command not found: " + name);
				return;
			}
			try
			{
				if (method is Command.OneStringArg) ((Command.OneStringArg)method)(split < 0 ? string.Empty : line.Substring(split + 1).Trim());
				else ((Command.NoArgs)method)();
			}
			catch (Exception e) { Log("Command " + name + " failed: " + (e.InnerException ?? e).Message); }
		}
	}
}
