/*
 * Checks which targets files TCBuildInterop adds to a project, depending on its extension. A
 * .cbproj runs TCInitTasks before the requested targets, a .groupproj gets only the group targets
 * file, and a project that imports the TC targets itself gets no warning about a second import.
 * The build without BDS runs in a separate AppDomain that is unloaded afterwards, with the
 * recorder passed across as a MarshalByRefObject.
 */
using System;
using System.Linq;
using TCTasks;
using Xunit;

namespace TCBuildInterop.Tests {
	public class TargetsTests {
		const string OwnTarget = "<Target Name=\"Own\"><Message Text=\"own target\" /></Target>";

		/// <summary>
		/// Builds in a new AppDomain: once loaded, the Borland task assemblies are found without
		/// the resolver, and so without BDS.
		/// </summary>
		public class FreshDomainBuild : MarshalByRefObject {
			/// <summary>
			/// Called through a proxy; the callback stays in the test domain, so its Calls list
			/// fills there.
			/// </summary>
			public bool Build(string path, ITCMessageCallback callback) {
				return new TCBuildInterop { MessageCallback = callback }.Build(path, "Own", null);
			}
		}

		[Fact]
		public void CppProjectRunsTCInitTasksFirst() {
			var calls = BuildTests.Build(new TCBuildInterop(), BuildTests.WriteProject(".cbproj", OwnTarget), "Own", true);

			// TCInitTasks must start first even though only Own was asked for.
			Assert.Equal(new[] { "Started|TCInitTasks", "Started|Own" }, calls.Where(c => c.StartsWith("Started|")));
		}

		[Fact]
		public void CppProjectFailsWithoutBDS() {
			// Cleared before the domain is created; the environment belongs to the process, so the
			// new domain sees it cleared too.
			Environment.SetEnvironmentVariable("BDS", null);
			// Reusing the current SetupInformation lets the new domain load the same test
			// assemblies.
			var domain = AppDomain.CreateDomain("NoBDS", null, AppDomain.CurrentDomain.SetupInformation);
			var build = (FreshDomainBuild)domain.CreateInstanceAndUnwrap(typeof(FreshDomainBuild).Assembly.FullName, typeof(FreshDomainBuild).FullName);
			var callback = new RecordingCallback();

			Assert.False(build.Build(BuildTests.WriteProject(".cbproj", OwnTarget), callback));
			// The domain is unloaded before the assertion; callback.Calls stays readable because
			// the recorder lives in the test domain.
			AppDomain.Unload(domain);
			Assert.Contains(callback.Calls, c => c.StartsWith("Error|") && c.Contains("BDS environment variable is not defined"));
		}

		[Fact]
		public void TargetsImportedByTheProjectAreNotImportedAgain() {
			var import = "<Import Project=\"" + PathHelpers.GetTCTargets() + "\" />";
			var calls = BuildTests.Build(new TCBuildInterop(), BuildTests.WriteProject(".cbproj", import + OwnTarget), "Own", true);

			// A warning containing "again" would show that the targets file was imported twice.
			Assert.DoesNotContain(calls, c => c.StartsWith("Warning|") && c.Contains("again"));
		}

		[Fact]
		public void GroupProjectImportsGroupTargetsOnly() {
			var calls = BuildTests.Build(new TCBuildInterop(), BuildTests.WriteProject(".groupproj", OwnTarget), "Own", true);

			Assert.Contains(calls, c => c.Contains("TCGroupTargets121.Targets"));
			// "TCGroupTargets121.Targets" does not contain "TCTargets121.Targets", so this check
			// cannot match the group file.
			Assert.DoesNotContain(calls, c => c.Contains("TCTargets121.Targets"));
		}
	}
}
