// Stand-ins for the game's plugin services: ads, invites and the leaderboard, each printing what it does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrolin.Plugins.Ads {

	public class AdsController {
		public static AdsController Instance = new AdsController();

		public void ShowInterstatialAd() {
			Console.WriteLine("Ads: interstitial shown");
		}
	}
}

namespace Telrolin.Plugins.ExternalServices {

	public class ExternalServiceController {
		public static ExternalServiceController Instance = new ExternalServiceController();

		public void InviteFriends(string text) {
			Console.WriteLine("Invite friends: " + text);
		}
	}
}

namespace Telrolin.Plugins.GameServices {

	// Keeps the submitted scores, in milliseconds
	public class GameServiceController {
		public static GameServiceController Instance = new GameServiceController();
		public List<long> scores = new List<long>();

		public void SubmitScore(long score) {
			scores.Add(score);
			Console.WriteLine("Leaderboard: score " + score + " submitted");
		}

		// Best (shortest) first
		public void OpenLeaderboard() {
			Console.WriteLine("Leaderboard: " + string.Join(", ", scores.OrderBy(s => s)));
		}
	}
}
