// Stand-in for the DevConsole in-game developer console asset: commands are registered by name and run from typed lines, output goes to standard output. Written for this project from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevConsole
{
	/// <summary>A console command: its name and the method it runs.</summary>
	public class Command
	{
		public delegate void NoArgs();
		public delegate void OneStringArg(string arg);

		public readonly string Name;
		private readonly Delegate method;

		internal Command(string name, Delegate method) { Name = name; this.method = method; }

		internal void Run(string argument)
		{
			if (method is OneStringArg) ((OneStringArg)method)(argument);
			else ((NoArgs)method)();
		}
	}

	/// <summary>
	/// The console: holds the added commands (names match ignoring case; adding a name again
	/// replaces the earlier command) and prints its log lines to standard output.
	/// </summary>
	public static class Console
	{
		private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

		public static void AddCommand(string name, Command.NoArgs method) { Add(name, method); }
		public static void AddCommand(string name, Command.OneStringArg method) { Add(name, method); }

		private static void Add(string name, Delegate method)
		{
			if (!string.IsNullOrEmpty(name) && method != null) commands[name] = new Command(name, method);
		}

		public static void Log(string message) { System.Console.WriteLine(message); }
		public static void Log(string message, Color color) { System.Console.WriteLine(message); }

		/// <summary>
		/// Runs a typed line: the first word names the command, the rest (trimmed, possibly empty)
		/// is its one string argument; a command without arguments ignores it. Returns false, and
		/// logs "Command not found: X", when no command has that name, or logs what a failing
		/// command threw.
		/// </summary>
		public static bool ExecuteLine(string line)
		{
			line = (line ?? string.Empty).Trim();
			if (line.Length == 0) return false;
			int split = line.IndexOfAny(new[] { ' ', '\t' });
			string name = split < 0 ? line : line.Substring(0, split);
			string argument = split < 0 ? string.Empty : line.Substring(split + 1).Trim();
			Command command;
			if (!commands.TryGetValue(name, out command))
			{
				Log("Command not found: " + name);
				return false;
			}
			try { command.Run(argument); }
			catch (Exception e)
			{
				Log("Command " + name + " failed: " + (e.InnerException ?? e).Message);
				return false;
			}
			return true;
		}
	}
}
