using System;
using System.IO;
using System.Reflection;

using TCTasks;

namespace TCLoader {
	/// <summary>
	/// Build task whose static constructor hooks assembly resolution for the whole AppDomain, so
	/// creating one instance is enough to install the resolver.
	/// </summary>
	public class TCInitTasks : Microsoft.Build.Utilities.Task {
		static TCInitTasks() {
            // Resolve assemblies that cannot be found otherwise from the BDS bin directory.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
		}

		public override bool Execute() {
			// Load the Borland tasks for us. Since this module is going to
			// implement our own tasks, which may implement Borland interfaces, we need to
			// ensure the Borland tasks are loaded ahead of time.
			AppDomain.CurrentDomain.Load("Borland.Build.Tasks.Common");
			AppDomain.CurrentDomain.Load("Borland.Build.Tasks.Delphi");
			AppDomain.CurrentDomain.Load("Borland.Build.Tasks.Cpp");
			return true;
		}

		/// <summary>
		/// Returning null lets the runtime keep failing normally when the DLL is not present in the
		/// BDS bin directory.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			var asmName = new AssemblyName(args.Name);
			// Only the simple name is used, so version and public key in the request are ignored.
			string asmPath = Path.Combine(PathHelpers.GetBDSBin(), asmName.Name + ".dll");

			if (File.Exists(asmPath))
				return Assembly.LoadFrom(asmPath);

			return null;
		}
	}
}
