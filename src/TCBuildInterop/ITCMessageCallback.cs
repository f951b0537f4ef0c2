/*
 * COM-visible sink for build output, fed by TCMessageCallbackLogger with MSBuild errors, warnings,
 * messages, target starts and console-formatted text.
 */
using System;
using System.Runtime.InteropServices;

namespace TCBuildInterop {
	[ComVisible(true)]
	[Guid("A2E2955C-26E5-4347-AEFF-F5693DDFFA6D")]
	public interface ITCMessageCallback {
		//Task could be null here
		void OnConsoleMessage(string message);
		void OnError(string taskName, string file, int line, int col, string code, string message);
		void OnMessage(string taskName, string message);
		/// <summary>
		/// Receives the target name from TCMessageCallbackLogger, not a task name.
		/// </summary>
		void OnTaskStarted(string taskName);
		void OnWarning(string taskName, string file, int line, int col, string code, string message);
	}
}
