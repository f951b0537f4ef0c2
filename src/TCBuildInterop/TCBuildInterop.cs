using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Build.BuildEngine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using Borland.Build.Tasks.Common;

using TCLoader;

using TCTasks;

using Project = Microsoft.Build.BuildEngine.Project;

namespace TCBuildInterop {
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("8C9B9036-F4FF-49AF-AB5B-76AE367D220C")]
	public class TCBuildInterop : ITCBuildInterop{
		private TCInitTasks initTasks = new TCInitTasks();
		/// <summary>
		/// Task names match case-insensitively; adding a name again replaces its earlier host
		/// object.
		/// </summary>
		private Dictionary<string, ITaskHost> taskHosts = new Dictionary<string, ITaskHost>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Used with a split limit of 2, so a value may itself contain '='.
		/// </summary>
		private static readonly char[] PropertyItemDelimiter = new char[] { '=' };

		public TCBuildInterop()  {
		}

		public void AddHostObject(string taskName, ITaskHost hostObject) {
			taskHosts[taskName] = hostObject;
		}

		/// <summary>
		/// Never throws to the caller: any exception is sent to MessageCallback and reported as
		/// false.
		/// </summary>
		public bool Build(string projectFileName, string targets, string propertyOverride) {
			Engine engine = null;
			try {
				var logger = new TCMessageCallbackLogger(MessageCallback);

				engine = new Engine();
				engine.RegisterLogger(logger);

				var proj = new Project(engine);

				ITaskHost bccHost;
				String projContent = "";

				//BDSHostObject now performs compatibility upgrade.
				if (taskHosts.TryGetValue("bcc32", out bccHost)) {
					// Group projects are never loaded through the host object, even when bcc32 is
					// registered.
					if (!".groupproj".Equals(Path.GetExtension(projectFileName), StringComparison.OrdinalIgnoreCase)) {
						var sharedObject = bccHost as IBDSHostObject;
						if (sharedObject != null)
							projContent = sharedObject.GetProjectContent(projectFileName);
					}
				}

				// An empty result from the host object falls back to loading the file from disk.
				if (!String.IsNullOrEmpty(projContent)) {
					// Set before LoadXml so relative imports and paths resolve against the real
					// project location.
					proj.FullFileName = projectFileName;
					proj.LoadXml(projContent);
				}
				else {
					proj.Load(projectFileName);
				}

                var tcTargetsFile = default(string);

                // Add TCTargets.
                if (Path.GetExtension(projectFileName).Equals(".groupproj", StringComparison.OrdinalIgnoreCase))
                    tcTargetsFile = PathHelpers.GetTCGroupTargets();
                else if (Path.GetExtension(projectFileName).Equals(".cbproj", StringComparison.OrdinalIgnoreCase))
                    tcTargetsFile = PathHelpers.GetTCTargets();

                bool hasChanges = false;
                if (tcTargetsFile != null) {
					var imports = proj.Imports.Cast<Import>();
					// Skips the import when the project already pulls in the same targets file,
					// avoiding a duplicate.
					if (!imports.Any(i => i.EvaluatedProjectPath.Equals(tcTargetsFile, StringComparison.OrdinalIgnoreCase))) {
						proj.AddNewImport(tcTargetsFile, "");
                        hasChanges = true;
                    }
                }

				// ---- PROPERTY OVERRIDES -----
				if (propertyOverride != null) {
					var dictionary = ParsePropertyOverride(propertyOverride);
					foreach (var prop in dictionary)
						proj.SetProperty(prop.Key, prop.Value);
					// Keeps the raw override string visible to the targets alongside the parsed
					// properties.
					proj.SetProperty("TC_PropertyOverride", propertyOverride);
                    hasChanges = true;
                }
				// ---- PROPERTY OVERRIDES -----

				if (hasChanges) {
                    // There is no way to get SetProperty / AddImport (and other mutators)
                    // to take effect, you need to call Evaluate(). Calling EvaluatedItems
                    // does it automatically.
                    var ignored = proj.EvaluatedItems;
				}

				// Flattens every task of every target, so a task name shared by several targets
				// gets the same host object.
				var projTasks = proj.Targets.Cast<Target>().SelectMany(t => t.Cast<BuildTask>());

				foreach (var task in projTasks) {
					var taskName = task.Name;

					if (taskName.Equals("TCLink", StringComparison.OrdinalIgnoreCase)) {
						// BDSCOMMON Link task is still named ilink32, but it has been renamed
						// in the .targets file to avoid conflicting with the ilink task that
						// links compiled ObjectiveC dlls.  Override that here so that the
						// BDSCOMMON Link task gets its hostobject.
						taskName = "ilink32";
					}

					// If the task already has a host object, don't override it; that
					// means that BDSBuild is running inside VS.
					if (task.HostObject != null)
						continue;

					ITaskHost hostObject;
					if (!taskHosts.TryGetValue(taskName, out hostObject))
						continue;

					// If the bcc32 host object is an IBDSHostObject, then
					// set the full directory path, if one has not been explicitly specified.
					var sharedObject = bccHost as IBDSHostObject;
					if (sharedObject != null)
					{
						// Set the full path of the current proj being built, if none 
						// has been specified
						string projFullPath = sharedObject.GetProjectFullPath();
						if (String.IsNullOrEmpty(projFullPath))
							sharedObject.SetProjectFullPath(projectFileName);

                        // Provide the logger
						sharedObject.SetLogger(logger);
					}

					task.HostObject = hostObject;
				}


				// Get the target to build.  Assume ; as the delimitter
				return proj.Build(targets.Split(';'));
			}
			catch (Exception ex) {
				LogError(ex);
				return false;
			}
			finally {
				// Shuts the loggers down and drops them, so no build keeps its logger and callback.
				if (engine != null)
					engine.UnregisterAllLoggers();
			}
		}

        private void LogError(Exception ex) {
			if (MessageCallback != null)
				MessageCallback.OnConsoleMessage("Exception thrown while building: " + ex.ToString());
		}

		/// <summary>
		/// Splits "A=1;B=\"x;y\"" into A=1 and B=x;y: semicolons inside quotes do not separate
		/// items. Items without '=' are dropped, repeated keys keep the last value, and keys are
		/// case-sensitive.
		/// </summary>
		private Dictionary<string, string> ParsePropertyOverride(string propertyOverride) {
			var dictionary = new Dictionary<string, string>();
			var inQuotes = false;
			var startIndex = 0;
			for (int i = 0; i < propertyOverride.Length; i++) {
				if (propertyOverride[i] == '\"') {
					inQuotes = !inQuotes;
					continue;
				}
				else if (propertyOverride[i] == ';' && !inQuotes) {
					// Skips empty items such as those from ";;" or a leading ';'.
					if (startIndex < i) {
						// Parse out a single element.
						var fragments = propertyOverride.Substring(startIndex, i - startIndex).Split(PropertyItemDelimiter, 2);
						if (fragments.Length == 2)
							dictionary[fragments[0]] = fragments[1].Trim('\"');
					}
					startIndex = i + 1;
				}
			}

			// Do the last element.
			if (startIndex < propertyOverride.Length) {
				var fragments = propertyOverride.Substring(startIndex).Split(PropertyItemDelimiter, 2);
				if (fragments.Length == 2)
					dictionary[fragments[0]] = fragments[1].Trim('\"');
			}
			return dictionary;
		}

		public ITCMessageCallback MessageCallback { get; set; }
	}
}
