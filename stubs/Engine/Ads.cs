// Stand-in for Unity Ads (UnityEngine.Advertisements), plain engine stand-in for running the game
// without Unity: a rewarded video is always ready and reports Finished when shown.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool IsReady(string placementId = null) {
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions) {
			if (showOptions != null && showOptions.resultCallback != null) {
				showOptions.resultCallback(ShowResult.Finished);
			}
		}
	}
}
