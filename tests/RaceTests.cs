using System;
using System.IO;
using System.Linq;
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
		Console.SetOut(output);
		RealTimeRoom.folder = Directory.CreateTempSubdirectory().FullName;
		MainMenuController.isMultiplayer = online;
		GameServiceController.Instance.scores.Clear();
		Engine.builder = Program.build;
		SceneManager.LoadScene(1);
		Program.run("wait 0.1");
		return UnityEngine.Object.FindObjectOfType<UdderController>();
	}

	static void fillThePail() {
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
		Assert.Equal((parts[0] * 60 + parts[1]) * 100 + parts[2], score / 10);
	}
}
