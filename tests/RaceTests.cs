/*
 * Drives the race scene built by the example's builder through xUnit tests, using the host's
 * commands and direct frame steps, then checks the scene's objects, the console output and the
 * packets written to a fresh room folder. start resets the statics the race reads before loading
 * scene 1, opponent appends packets to a file that the room hands on between frames, and sent
 * reads this copy's outgoing file. Tests run one at a time because they share these statics.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Telrolin.Plugins.GameServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game's statics are shared
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RaceTests {
	StringWriter output = new StringWriter();

	// A fresh race scene from the example's builder, its first frames run
	UdderController start(bool online) {
		// xUnit makes a new instance for each test, so each test captures only its own console
		// output.
		Console.SetOut(output);
		// A new empty folder for each test, so packets and delivery offsets from earlier tests are
		// never picked up.
		RealTimeRoom.folder = Directory.CreateTempSubdirectory().FullName;
		MainMenuController.isMultiplayer = online;
		RemoteUdderController.opponentName = string.Empty;
		RemoteUdderController.isRematch = false;
		UdderController.myAliasSent = false;
		FB.IsInitialized = FB.IsLoggedIn = false;
		GameServiceController.Instance.scores.Clear();
		Engine.builder = Program.build;
		SceneManager.LoadScene(1);
		// Six frames, so every script's Start has run before the test looks at the scene.
		Program.run("wait 0.1");
		return UnityEngine.Object.FindObjectOfType<UdderController>();
	}

	// Packets from the other copy, through the room
	static void opponent(params string[] packets) {
		// Any file name other than this copy's alias is read as the opponent's; the six frames let
		// the room deliver the lines.
		File.AppendAllLines(Path.Combine(RealTimeRoom.folder, "opponent"), packets);
		Program.run("wait 0.1");
	}

	static string[] sent() {
		return File.ReadAllLines(Path.Combine(RealTimeRoom.folder, RealTimeRoom.alias));
	}

	static RemoteUdderController remote(UdderController game) {
		return game.secondPlayer.GetComponent<RemoteUdderController>();
	}

	static void fillThePail() {
		// Nine pulls of all four udders, which the tests rely on to finish a race.
		for(int i = 0; i < 9; i++) {
			Program.run("pull 1 2 3 4");
		}
	}

	[Fact]
	public void soloRaceFillsThePailAndSubmitsTheTime() {
		UdderController game = start(false);
		float empty = game.milkLevel.transform.localPosition.y;

		// A drag upward adds no milk and plays no fill
		Vector2 at = new Vector2(Screen.width / 5, Screen.height * 0.4f);
		foreach(TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended }) {
			Input.touches = new[] { new Touch { position = at, phase = phase } };
			at.y += 30;
			Engine.step(1 / 60f);
		}
		Input.touches = new Touch[0];
		Assert.Equal(empty, game.milkLevel.transform.localPosition.y);
		Assert.DoesNotContain("Sound", output.ToString());

		fillThePail();
		string time = game.minutes.text + ":" + game.secs.text + ":" + game.milliSecs.text;
		Assert.True(game.gameOverPanel.activeSelf);
		Assert.Equal("Your Time is  " + time, game.singleYourTime.text);
		Assert.Contains("Sound: halfFilledSounds", output.ToString());
		Assert.Contains("Sound: cowSound", output.ToString());
		long score = GameServiceController.Instance.scores.Single();
		int[] parts = time.Split(':').Select(int.Parse).ToArray();
		// The test reads the third part as hundredths: "00:05:07" gives 507, which must equal the
		// millisecond score divided by 10.
		Assert.Equal((parts[0] * 60 + parts[1]) * 100 + parts[2], score / 10);
	}

	[Fact]
	public void onlineRaceWaitsForBothAndMirrorsTheOpponentWhoWins() {
		UdderController game = start(true);
		Assert.True(game.waitingPanel.activeSelf);
		Assert.StartsWith("Waiting", game.waitingText.text);
		Assert.Equal("", game.minutes.text);

		// The 20-character name checks truncation to 13 characters and three dots below.
		opponent("Name:AnAliasOfTwentyChars", "Ready", "ReceivedReady", "AliasReceived", "Udder4");
		Assert.False(game.waitingPanel.activeSelf);
		Assert.NotEqual("", game.minutes.text);
		// One Udder4 packet raises the opponent's level from -8.95 to -8.943, a step of 0.007.
		Assert.Equal(-8.943f, remote(game).milkLevel.transform.localPosition.y, 3);
		Assert.True(remote(game).udderBlobs[3].activeSelf);
		// Compared as sets, so the order and repeats of sent packets do not matter.
		Assert.Subset(sent().ToHashSet(), new[] { "Name:" + MainMenuController.myAlias, "Ready", "ReceivedReady", "AliasReceived" }.ToHashSet());

		// The opponent finishes first
		opponent("OpponentFinished", "Time:00:05:00");
		fillThePail();
		Assert.True(remote(game).youLose.activeInHierarchy);
		Assert.False(remote(game).youWin.activeInHierarchy);
		Assert.Equal("00:05:00", remote(game).remoteScore.text);
		Assert.Equal("AnAliasOfTwen...", remote(game).opponentNameText.text);
		Assert.Contains("OpponentFinished", sent());
	}

	[Fact]
	public void equalFinalTimesDraw() {
		UdderController game = start(true);
		opponent("Ready", "ReceivedReady");
		fillThePail();
		Assert.True(remote(game).youWin.activeInHierarchy);

		// Echoing this copy's own final time makes both times equal.
		opponent("OpponentFinished", "Time:" + game.yourTime.text);
		Assert.True(game.draw.activeInHierarchy);
		Assert.False(remote(game).youWin.activeInHierarchy);
		Assert.False(remote(game).youLose.activeInHierarchy);
	}

	[Fact]
	public void rematchReloadsTheRaceOnBothCopies() {
		UdderController game = start(true);
		opponent("Ready", "ReceivedReady");
		fillThePail();

		Program.run("click startRematch");
		UdderController rematch = UnityEngine.Object.FindObjectOfType<UdderController>();
		// Each load builds new objects, so a different controller shows the scene was loaded
		// again.
		Assert.NotSame(game, rematch);
		Assert.True(rematch.waitingPanel.activeSelf);
		Assert.Contains("DoRematch", sent());
		Program.run("click sendRematchRequest");
		Assert.Equal("RematchRequest", sent().Last());

		// The other copy asks for it
		opponent("DoRematch");
		Assert.NotSame(rematch, UnityEngine.Object.FindObjectOfType<UdderController>());
		Assert.True(MainMenuController.isMultiplayer);
	}

	[Fact]
	public void pauseStopsTheTimerAndThePullsAndEscapeTwiceGoesToTheMenu() {
		UdderController game = start(false);
		Program.run("click pauseGame");
		string time = game.milliSecs.text;
		float level = game.milkLevel.transform.localPosition.y;
		Program.run("pull 1 2");
		Assert.True(game.panel.activeSelf);
		Assert.Equal(time, game.milliSecs.text);
		Assert.Equal(level, game.milkLevel.transform.localPosition.y);

		Program.run("click resumeGame");
		Program.run("pull 1 2");
		Assert.NotEqual(time, game.milliSecs.text);
		Assert.True(game.milkLevel.transform.localPosition.y > level);

		Program.run("escape");
		Assert.True(game.panel.activeSelf);
		Program.run("escape");
		Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
	}

	[Fact]
	public void twoFinishesShowOneInterstitialAndTheLeaderboardBestFirst() {
		start(false);
		// PlayerPrefs is static and shared with earlier tests, so the count is reset.
		PlayerPrefs.SetInt("gamescount", 0);
		Program.run("pull 1");
		fillThePail();
		Program.run("wait 1.5");
		Program.run("click restartLevel");
		fillThePail();
		// The interstitial must appear between 1.3 and 1.5 seconds after the second finish.
		Program.run("wait 1.3");
		Assert.DoesNotContain("Ads", output.ToString());
		Program.run("wait 0.2");
		Assert.Contains("Ads: interstitial shown", output.ToString());

		UdderController game = UnityEngine.Object.FindObjectOfType<UdderController>();
		Program.run("click inviteFriends");
		Assert.Contains("Invite friends: " + game.yourTime.text, output.ToString());
		Program.run("click showLeaderBoards");
		long[] scores = GameServiceController.Instance.scores.ToArray();
		// Best first means the second race's score, expected to be the shorter, is printed before
		// the first.
		Assert.Contains("Leaderboard: " + scores[1] + ", " + scores[0], output.ToString());
	}

	[Fact]
	public void facebookLoginHidesTheButtonAndBothLoggedInIsASocialHit() {
		UdderController game = start(true);
		Program.run("click connectWithFacebook");
		Assert.True(FB.IsInitialized);
		Assert.False(game.connectWithFbButton.activeSelf);

		opponent("FacebookLoggedIn");
		Assert.Contains("Analytics social hit: Facebook, Both players logged in", output.ToString());
	}
}
