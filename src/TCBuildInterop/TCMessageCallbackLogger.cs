/*
 * Relays MSBuild build events to an ITCMessageCallback. Initialize subscribes to the error,
 * message, target-started and warning events, and also initializes a wrapped ConsoleLogger whose
 * formatted text comes back through OnConsoleMessage. Every handler checks for a null callback, so
 * a logger built without one drops events. Shutdown passes on to the wrapped ConsoleLogger as
 * well.
 */
using System;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using Microsoft.Build.BuildEngine;

namespace TCBuildInterop
{
    public class TCMessageCallbackLogger : Logger
    {
		private ITCMessageCallback _Callback;
		private ConsoleLogger _ConsoleLogger;

		public TCMessageCallbackLogger(ITCMessageCallback callback)
		{
			_Callback = callback;
			// The ConsoleLogger writes nothing itself: its text goes to OnConsoleMessage and its
			// colour changes go to the empty handlers, so only plain text reaches the callback.
			_ConsoleLogger = new ConsoleLogger(LoggerVerbosity.Normal, OnConsoleMessage, OnColorSet, OnColorReset);
		}

        public override void Initialize(IEventSource eventSource)
        {
			eventSource.ErrorRaised += new BuildErrorEventHandler(OnErrorRaised);
			eventSource.MessageRaised += new BuildMessageEventHandler(OnMessageRaised);
			eventSource.TargetStarted += new TargetStartedEventHandler(OnTaskStarted);
			eventSource.WarningRaised += new BuildWarningEventHandler(OnWarningRaised);
			_ConsoleLogger.Initialize(eventSource);
        }

		public override void Shutdown()
		{
			_ConsoleLogger.Shutdown();
			base.Shutdown();
		}

		void OnColorReset()
		{

		}

		void OnColorSet(ConsoleColor color)
		{

		}

		void OnConsoleMessage(string Message)
		{
			if (_Callback != null)
				_Callback.OnConsoleMessage(Message);
		}

	    void OnErrorRaised(object sender, BuildErrorEventArgs e) {
			if (_Callback != null)
				_Callback.OnError(e.SenderName, e.File, e.LineNumber, e.ColumnNumber, e.Code, e.Message);
		}

		void OnMessageRaised(object sender, BuildMessageEventArgs e) {
			if (_Callback != null)
				_Callback.OnMessage(e.SenderName, e.Message);
		}

		/// <summary>
		/// Forwards the target name despite this handler's name.
		/// </summary>
		void OnTaskStarted(object sender, TargetStartedEventArgs e) {
			if (_Callback != null)
				_Callback.OnTaskStarted(e.TargetName);
		}

		void OnWarningRaised(object sender, BuildWarningEventArgs e) {
			if (_Callback != null)
				_Callback.OnWarning(e.SenderName, e.File, e.LineNumber, e.ColumnNumber, e.Code, e.Message);
		}
	}
}
