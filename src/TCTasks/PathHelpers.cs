/*
 * Builds file paths: the bin folder under the directory named by the BDS environment variable, and
 * the two TC targets files beside the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace TCTasks
{
    public static class PathHelpers
    {
        private const  string TCGroupTargets  = "TCGroupTargets121.Targets";
        private const  string TCTargets       = "TCTargets121.Targets";

		public static  string GetBDSBin() {
            // An unset or empty BDS throws instead of yielding a partial path.
            string bds = Environment.GetEnvironmentVariable("BDS");
            if (string.IsNullOrEmpty(bds))
                throw new Exception("BDS environment variable is not defined");
            return Path.Combine(bds, "bin");
		}

		public static string GetTCGroupTargets() {
			return Path.Combine(GetTCPath(), TCGroupTargets);
		}

		public static string GetTCPath() {
			// The targets files must sit next to the assembly holding this code.
			string asmPath = Assembly.GetExecutingAssembly().Location;
			return Path.GetDirectoryName(asmPath);
		}

		public static string GetTCTargets() {
			return Path.Combine(GetTCPath(), TCTargets);
		}
	}
}
