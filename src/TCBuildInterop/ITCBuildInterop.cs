/*
 * COM-visible contract: register host objects by task name, set the message callback, then build a
 * project's targets with optional property overrides.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Build.Framework;

namespace TCBuildInterop {
	[ComVisible(true)]
	[Guid("B716EDBB-89CE-45A6-8B39-43F64794B696")]
	public interface ITCBuildInterop {
		void AddHostObject(string taskName, ITaskHost hostObject);
		bool Build(string projectFileName, string targets, string propertyOverride);
        ITCMessageCallback MessageCallback { get; set; }
	}

}
