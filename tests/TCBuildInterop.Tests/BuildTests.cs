/*
 * Runs TCBuildInterop.Build on small MSBuild projects written to fresh temporary folders, and
 * records every callback as one string so the tests can check the order and text of the forwarded
 * events. Build sets BDS to the repository's stubs/BDS folder before each run and returns only
 * that run's recorded lines; HostObjectTests and TargetsTests reuse WriteProject, ProjectXml and
 * Build. Parallel test runs are turned off for the assembly because Build sets the process-wide
 * BDS variable and TargetsTests clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TCBuildInterop.Tests {
	/// <summary>
	/// Records each callback as one line: kind|file|code|text.
	/// </summary>
	public class RecordingCallback : MarshalByRefObject, ITCMessageCallback {
		/// <summary>
		/// Filled in callback order; taskName, line and col are dropped except for Started, so
		/// assertions match on file, code and text only.
		/// </summary>
		public List<string> Calls = new List<string>();

		public void OnConsoleMessage(string message) { Calls.Add("Console|" + message); }
		public void OnError(string taskName, string file, int line, int col, string code, string message) { Calls.Add("Error|" + file + "|" + code + "|" + message); }
		public void OnMessage(string taskName, string message) { Calls.Add("Message|" + message); }
		public void OnTaskStarted(string taskName) { Calls.Add("Started|" + taskName); }
		public void OnWarning(string taskName, string file, int line, int col, string code, string message) { Calls.Add("Warning|" + file + "|" + code + "|" + message); }
	}

	public class BuildTests {
		/// <summary>
		/// Goes five folders up from the test binaries, so the output folder must sit five levels
		/// below the repository root for this to land on stubs/BDS.
		/// </summary>
		public static readonly string StandInBDS = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/BDS"));

		public static string ProjectXml(string body) {
			return "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" + body + "</Project>";
		}

		public static string WriteProject(string extension, string body) {
			// The GUID in "N" form gives every project its own folder, so each file can be called
			// Sample and tests never overwrite one another.
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var path = Path.Combine(dir, "Sample" + extension);
			File.WriteAllText(path, ProjectXml(body));
			return path;
		}

		/// <summary>
		/// Builds with BDS at the stand-in and checks the result.
		/// </summary>
		public static List<string> Build(TCBuildInterop interop, string path, string targets, bool expected) {
			// Set again before every build because CppProjectFailsWithoutBDS clears it.
			Environment.SetEnvironmentVariable("BDS", StandInBDS);
			var callback = new RecordingCallback();
			// A new recorder replaces any earlier one, so the returned list holds only this
			// build's calls.
			interop.MessageCallback = callback;
			Assert.Equal(expected, interop.Build(path, targets, null));
			return callback.Calls;
		}

		[Fact]
		public void BuildsTargetsInOrderAndForwardsEvents() {
			var path = WriteProject(".proj",
				"<Target Name=\"A\"><Message Text=\"hello from A\" Importance=\"high\" /></Target>" +
				"<Target Name=\"B\"><Warning Text=\"careful\" File=\"b.cpp\" Code=\"W42\" /></Target>");
			var calls = Build(new TCBuildInterop(), path, "A;B", true);

			// Only Started lines are compared, so other events in between cannot upset the check
			// that A starts before B, as in "A;B".
			Assert.Equal(new[] { "Started|A", "Started|B" }, calls.Where(c => c.StartsWith("Started|")));
			Assert.Contains("Message|hello from A", calls);
			Assert.Contains("Warning|b.cpp|W42|careful", calls);
			// The high-importance message is expected twice: as a Message event and as console
			// text.
			Assert.Contains(calls, c => c.StartsWith("Console|") && c.Contains("hello from A"));
		}

		[Fact]
		public void ErrorTaskFailsTheBuild() {
			var path = WriteProject(".proj", "<Target Name=\"A\"><Error Text=\"broken\" File=\"a.cpp\" Code=\"E7\" /></Target>");
			var calls = Build(new TCBuildInterop(), path, "A", false);

			Assert.Contains("Error|a.cpp|E7|broken", calls);
		}

		[Fact]
		public void MissingProjectIsReportedAsException() {
			// The path does not exist; Build is expected to report the exception as console text
			// and return false, not throw.
			var calls = Build(new TCBuildInterop(), "/no/such/Missing.proj", "A", false);

			Assert.Contains(calls, c => c.StartsWith("Console|Exception thrown while building: "));
		}

		[Fact]
		public void WithoutCallbackOutputIsDropped() {
			var path = WriteProject(".proj", "<Target Name=\"A\"><Message Text=\"dropped\" /></Target>");
			var interop = new TCBuildInterop();

			// With no MessageCallback, neither a passing nor a failing build may throw, and the
			// result is still returned.
			Assert.True(interop.Build(path, "A", null));
			Assert.False(interop.Build(path + ".missing", "A", null));
		}

		[Fact]
		public void PropertyOverrideRules() {
			// ParsePropertyOverride is private, so it is reached through reflection.
			var parse = typeof(TCBuildInterop).GetMethod("ParsePropertyOverride", BindingFlags.Instance | BindingFlags.NonPublic);
			var parsed = (Dictionary<string, string>)parse.Invoke(new TCBuildInterop(), new object[] { "A=1;B=\"x;y\";C=a=b;junk;;A=2;a=3" });

			// Worked example: the later A=2 overwrites A=1, quotes keep x;y whole and are
			// stripped, only the first '=' splits C=a=b, junk and the empty entry are dropped, and
			// a=3 stays apart from A, so keys are case-sensitive.
			Assert.Equal(new Dictionary<string, string> { { "A", "2" }, { "B", "x;y" }, { "C", "a=b" }, { "a", "3" } }, parsed);
		}
	}
}
