// Stand-in for the IDE's Borland.Build.Tasks.Common assembly: only the members that
// TCBuildInterop calls. The IDE implements this interface; the project does not.
using Microsoft.Build.Framework;

namespace Borland.Build.Tasks.Common {
	public interface IBDSHostObject {
		string GetProjectContent(string projectFileName);
		string GetProjectFullPath();
		void SetProjectFullPath(string projectFullPath);
		void SetLogger(ILogger logger);
	}
}
