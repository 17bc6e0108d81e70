// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service: it initialises and logs in when asked, and says so.
using System;
using System.Collections.Generic;

namespace Facebook.Unity {

	public interface IResult {
		string Error { get; }
	}

	class LoginResult : IResult {
		public string Error => null;
	}

	public static class FB {
		public static bool IsInitialized = false;
		public static bool IsLoggedIn = false;

		public static void Init(Action onInitComplete) {
			IsInitialized = true;
			Console.WriteLine("Facebook: initialised");
			onInitComplete();
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, Action<IResult> callback) {
			IsLoggedIn = true;
			Console.WriteLine("Facebook: logged in with " + string.Join(", ", permissions));
			callback(new LoginResult());
		}
	}
}
