// The example host program: it plays the IDE's part, creating TCBuildInterop with a console
// callback and a bcc32 host object, so that a build can be run from the command line.
using System;
using System.IO;
using Borland.Build.Tasks.Common;
using Microsoft.Build.Framework;
using TCBuildInterop;

namespace Example {
	class ConsoleCallback : ITCMessageCallback {
		public void OnConsoleMessage(string message) { Console.WriteLine("Console: " + message); }
		public void OnError(string taskName, string file, int line, int col, string code, string message) { Console.WriteLine("Error: {0} {1}({2},{3}) {4}: {5}", taskName, file, line, col, code, message); }
		public void OnMessage(string taskName, string message) { Console.WriteLine("Message: {0}: {1}", taskName, message); }
		public void OnTaskStarted(string taskName) { Console.WriteLine("TaskStarted: " + taskName); }
		public void OnWarning(string taskName, string file, int line, int col, string code, string message) { Console.WriteLine("Warning: {0} {1}({2},{3}) {4}: {5}", taskName, file, line, col, code, message); }
	}

	/// <summary>
	/// Hands on the unsaved project text, as the IDE does; "" loads the project from disk.
	/// </summary>
	class HostObject : ITaskHost, IBDSHostObject {
		private string _ProjectText;
		private string _ProjectFullPath;

		public HostObject(string projectText) {
			_ProjectText = projectText;
		}

		public string GetProjectContent(string projectFileName) { return _ProjectText; }
		public string GetProjectFullPath() { return _ProjectFullPath; }

		public void SetProjectFullPath(string projectFullPath) {
			Console.WriteLine("SetProjectFullPath: " + projectFullPath);
			_ProjectFullPath = projectFullPath;
		}

		public void SetLogger(ILogger logger) { Console.WriteLine("SetLogger: " + logger.GetType().Name); }
	}

	static class Program {
		static int Main(string[] args) {
			if (args.Length < 2) {
				Console.Error.WriteLine("usage: Example.exe <project file> <targets> [<property overrides> [<project text file>]]");
				return 1;
			}
			var interop = new TCBuildInterop.TCBuildInterop { MessageCallback = new ConsoleCallback() };
			interop.AddHostObject("bcc32", new HostObject(args.Length > 3 ? File.ReadAllText(args[3]) : ""));
			var propertyOverride = args.Length > 2 && args[2] != "" ? args[2] : null;
			var result = interop.Build(Path.GetFullPath(args[0]), args[1], propertyOverride);
			Console.WriteLine("Build result: " + result);
			return result ? 0 : 1;
		}
	}
}
