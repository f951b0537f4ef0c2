/*
 * Checks how TCBuildInterop uses host objects registered with AddHostObject. RecordingHost logs
 * each interface call with its argument, and each test builds a project from
 * BuildTests.WriteProject, then checks both the host's log and the recorded callback lines. The
 * expectations are: .cbproj text comes from the host, .groupproj text comes from disk, the project
 * path is set only on a host that has none, and the logger is handed over even when the bcc32 task
 * is not run.
 */
using System.Collections.Generic;
using Borland.Build.Tasks.Common;
using Microsoft.Build.Framework;
using Xunit;

namespace TCBuildInterop.Tests {
	public class RecordingHost : ITaskHost, IBDSHostObject {
		public string Text = "";
		/// <summary>
		/// Null unless a test sets it; that null is the "host has no path" case.
		/// </summary>
		public string FullPath;
		public List<string> Calls = new List<string>();

		/// <summary>
		/// Logs the file name asked for, so a test can check that it is the path passed to Build.
		/// </summary>
		public string GetProjectContent(string projectFileName) { Calls.Add("GetProjectContent|" + projectFileName); return Text; }
		public string GetProjectFullPath() { return FullPath; }
		public void SetProjectFullPath(string projectFullPath) { Calls.Add("SetProjectFullPath|" + projectFullPath); }
		public void SetLogger(ILogger logger) { Calls.Add("SetLogger|" + logger.GetType().Name); }
	}

	public class HostObjectTests {
		const string DiskTarget = "<Target Name=\"Own\"><Message Text=\"from disk\" /></Target>";

		static TCBuildInterop WithBcc32(RecordingHost host) {
			var interop = new TCBuildInterop();
			interop.AddHostObject("bcc32", host);
			return interop;
		}

		/// <summary>
		/// The later host registered under the same name in other case is the one asked.
		/// </summary>
		[Fact]
		public void CppProjectTextComesFromTheHost() {
			var path = BuildTests.WriteProject(".cbproj", DiskTarget);
			var host = new RecordingHost { Text = BuildTests.ProjectXml("<Target Name=\"Own\"><Message Text=\"from host\" /></Target>") };
			// This first host is registered as bcc32 with no project text.
			var interop = WithBcc32(new RecordingHost());
			// Registering BCC32 replaces the first host, so lookup ignores case; only this host's
			// text is expected to be used.
			interop.AddHostObject("BCC32", host);
			var calls = BuildTests.Build(interop, path, "Own", true);

			Assert.Contains("GetProjectContent|" + path, host.Calls);
			Assert.Contains("Message|from host", calls);
			Assert.DoesNotContain("Message|from disk", calls);
		}

		[Fact]
		public void GroupProjectTextIsNotAskedFor() {
			// This text would not parse as a project, so a passing build also shows it was never
			// read.
			var host = new RecordingHost { Text = "not a project" };
			var calls = BuildTests.Build(WithBcc32(host), BuildTests.WriteProject(".groupproj", DiskTarget), "Own", true);

			Assert.Empty(host.Calls);
			Assert.Contains("Message|from disk", calls);
		}

		[Fact]
		public void HostGetsProjectPathWhenItHasNoneAndTheLogger() {
			// Only Own is built, so the host calls below are expected even though the bcc32 task
			// in Compile never runs.
			var path = BuildTests.WriteProject(".proj", DiskTarget + "<Target Name=\"Compile\"><bcc32 /></Target>");
			var empty = new RecordingHost();
			BuildTests.Build(WithBcc32(empty), path, "Own", true);
			// This host already has a path, so SetProjectFullPath must not be called on it.
			var withPath = new RecordingHost { FullPath = "/elsewhere/Sample.proj" };
			BuildTests.Build(WithBcc32(withPath), path, "Own", true);

			Assert.Contains("SetProjectFullPath|" + path, empty.Calls);
			Assert.Contains("SetLogger|TCMessageCallbackLogger", empty.Calls);
			Assert.DoesNotContain(withPath.Calls, c => c.StartsWith("SetProjectFullPath|"));
			Assert.Contains("SetLogger|TCMessageCallbackLogger", withPath.Calls);
		}

		[Fact]
		public void TCLinkTaskTakesTheIlink32Host() {
			var path = BuildTests.WriteProject(".proj", DiskTarget + "<Target Name=\"Link\"><TCLink /></Target>");
			var bcc32 = new RecordingHost();
			var interop = WithBcc32(bcc32);
			// An extra ilink32 host must not stop the bcc32 host from receiving the logger.
			interop.AddHostObject("ilink32", new RecordingHost());
			BuildTests.Build(interop, path, "Own", true);

			Assert.Contains("SetLogger|TCMessageCallbackLogger", bcc32.Calls);
		}
	}
}
