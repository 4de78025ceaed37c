/*
 * Carries one session id with the scores to submit under it. WebScores builds the package, and
 * CheckScoreSendPackage validates it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	[Serializable]
	public class WebScoreSendPackage
	{
		public string sessionId;
		public List<WebScore> scores;

		public WebScoreSendPackage()
		{
		}

		public override string ToString()
		{
			return "[WebScoreSendPackage sessionId=" + sessionId + " scores=" +
				Strings.Join( ",", scores, null, false ) + "]";
		}
	}
}
