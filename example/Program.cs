// The host's part, in place of the engine's player: builds the race scene (scene 1) in code as the Unity
// scene would, runs 60 frames a second and takes typed commands, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	/// <summary>
	/// False lets frames run as fast as they can; only Main sets it true, so tests that call run
	/// and build directly are not held to real time.
	/// </summary>
	static bool paced = false; // real time, so that two copies keep pace
	static Stopwatch clock = Stopwatch.StartNew();
	/// <summary>
	/// Milliseconds since clock started before which the next paced frame may not run; it grows by
	/// 16.67 a frame, so after a late frame the following ones wait less until they catch up.
	/// </summary>
	static double due = 0;

	static void Main() {
		paced = true;
		BlockingCollection<string> lines = new BlockingCollection<string>();
		// Reads the console on its own thread so frames keep running while nothing is typed; end
		// of input completes the collection, which ends the loop in Main.
		new Thread(() => {
			string line;
			while((line = Console.ReadLine()) != null) {
				lines.Add(line);
			}
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		// Set before LoadScene, which calls the builder at once when no frame is running.
		Engine.builder = build;
		SceneManager.LoadScene(1);
		while(!lines.IsCompleted) {
			// A waiting command runs in place of a frame; frames run only while no line is
			// waiting.
			if(lines.TryTake(out string line)) {
				try {
					run(line);
				}
				catch(Exception e) {
					// Commands called through reflection, like click, wrap the script's exception,
					// so its inner message is printed.
					Console.WriteLine(line + ": " + (e.InnerException ?? e).Message);
				}
			}
			else {
				frame();
			}
		}
	}

	static void frame() {
		if(paced) {
			due += 1000.0 / 60;
			while(clock.Elapsed.TotalMilliseconds < due) {
				Thread.Sleep(1);
			}
		}
		Engine.step(1 / 60f);
	}

	public static void run(string line) {
		// A blank line gives no words, so FirstOrDefault yields null and the help line is printed.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch(words.FirstOrDefault()) {
		case "pull":
			pull(words.Skip(1).Select(int.Parse).ToArray());
			break;
		case "wait":
			// "wait 0.5" runs 30 frames; a missing or non-numeric seconds word throws, which Main
			// reports.
			for(int i = 0; i < float.Parse(words[1]) * 60; i++) {
				frame();
			}
			break;
		case "click": // a button calling a public method of UdderController
			// Calls the method with no arguments on the first active UdderController; an unknown
			// name gives no MethodInfo, so the call throws.
			typeof(UdderController).GetMethod(words[1]).Invoke(UnityEngine.Object.FindObjectOfType<UdderController>(), null);
			break;
		case "escape":
			// Engine.step clears keyDown at the end of the frame, so the key counts for this one
			// frame only.
			Input.keyDown = KeyCode.Escape;
			frame();
			break;
		case "show":
			show();
			break;
		default:
			Console.WriteLine("Commands: pull N [N...], wait SECONDS, click METHOD, escape, show");
			break;
		}
	}

	// Udder n's place on the screen
	static Vector2 udderOnScreen(int n) {
		// With the 720 by 1280 screen, udders 1 to 4 get x of 144, 288, 432 and 576 (integer
		// division) and y of 512.
		return new Vector2(Screen.width * n / 5, Screen.height * 0.4f);
	}

	// One finger on each udder: touch, drag down a world unit over five frames, lift
	static void pull(int[] udders) {
		// Step 0 begins, steps 1 to 5 move and step 6 ends; each step lowers the finger by 25.6
		// pixels, so the last move is 128 pixels down, one world unit for the stub camera's 10
		// units over 1280 pixels.
		for(int step = 0; step <= 6; step++) {
			// Finger ids are places in the argument list, so each udder keeps one finger through
			// all seven frames.
			Input.touches = udders.Select((n, finger) => new Touch {
				fingerId = finger,
				position = new Vector2(udderOnScreen(n).x, udderOnScreen(n).y - step * Screen.height / 50f),
				phase = step == 0 ? TouchPhase.Began : step < 6 ? TouchPhase.Moved : TouchPhase.Ended
			}).ToArray();
			frame();
		}
		// Cleared so later frames see no finger.
		Input.touches = new Touch[0];
	}

	// What a player sees
	static void show() {
		UdderController game = UnityEngine.Object.FindObjectOfType<UdderController>();
		if(game == null) {
			Console.WriteLine("The scene is empty");
			return;
		}
		GameObject opponentMilk = game.secondPlayer.GetComponent<RemoteUdderController>().milkLevel;
		Console.WriteLine("timer " + game.minutes.text + ":" + game.secs.text + ":" + game.milliSecs.text
			+ ", milk level " + game.milkLevel.transform.localPosition.y.ToString("0.000")
			+ ", opponent's milk level " + opponentMilk.transform.localPosition.y.ToString("0.000"));
		// Children of hidden parents are left out, as activeInHierarchy checks the parent chain.
		GameObject[] shown = Engine.objects.Where(o => o.activeInHierarchy).ToArray();
		Console.WriteLine("shown: " + string.Join(", ", shown.Where(o => o.GetComponent<Text>() == null).Select(o => o.name)));
		foreach(Text text in shown.Select(o => o.GetComponent<Text>()).Where(t => t != null)) {
			Console.WriteLine(text.gameObject.name + ": \"" + text.text + "\"");
		}
	}

	// Scene 1 as the Unity scene holds it: an object for each public field, named after it
	public static void build(int index) {
		if(index != 1) {
			Console.WriteLine("Scene " + index + " (the main menu) is not in the files: the scene is empty");
			return;
		}
		UdderController game = new GameObject("UdderController").AddComponent<UdderController>();
		game.gameObject.AddComponent<AudioSource>();
		// secondPlayer exists only after fill, so its components can be added only from here on.
		fill(game, null);
		RemoteUdderController remote = game.secondPlayer.AddComponent<RemoteUdderController>();
		game.secondPlayer.AddComponent<SpriteRenderer>();
		game.secondPlayerBackground.AddComponent<SpriteRenderer>();
		// The remote's objects are made children of secondPlayer, so they are shown only while it
		// is active.
		fill(remote, game.secondPlayer.transform);

		GameObject[] udders = { game.udder1, game.udder2, game.udder3, game.udder4 };
		for(int i = 0; i < 4; i++) {
			// Puts each udder at the screen point the pull command touches, so the touch lands
			// inside its 1 by 1 collider.
			udders[i].transform.position = Camera.main.ScreenToWorldPoint(udderOnScreen(i + 1));
			udders[i].AddComponent<Collider2D>();
			udders[i].AddComponent<GameObjectExtension>();
			// udderBlobs is one of fill's four-element arrays, so it lines up with the four
			// udders.
			remote.udderBlobs[i].SetActive(false);
		}
		game.milkLevel.transform.localPosition = new Vector3(0, -5.5f);
		remote.milkLevel.transform.localPosition = new Vector3(3.36f, -8.95f, -3f);
		// Hidden until shown
		foreach(GameObject hidden in new[] { remote.milkLevel, game.panel, game.gameOverPanel, game.multiGameOver, game.draw, game.pauseButtonHover }) {
			hidden.SetActive(false);
		}
		foreach(GameObject banner in new[] { remote.youWin, remote.youLose, game.draw, game.RematchHover }) {
			// Parented to multiGameOver, the banners stay hidden until it is shown, whatever their
			// own flag.
			banner.transform.parent = game.multiGameOver.transform;
		}
	}

	static void fill(MonoBehaviour script, Transform parent) {
		Func<string, GameObject> place = name => {
			GameObject placed = new GameObject(name);
			placed.transform.parent = parent;
			return placed;
		};
		// DeclaredOnly skips inherited fields; fields of any type not handled below stay at their
		// defaults.
		foreach(FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
			Type type = field.FieldType;
			string name = field.Name;
			if(type == typeof(GameObject)) {
				field.SetValue(script, place(name));
			}
			else if(type == typeof(GameObject[])) {
				// Each GameObject array gets four objects named after the field with 1 to 4
				// appended.
				field.SetValue(script, Enumerable.Range(1, 4).Select(i => place(name + i)).ToArray());
			}
			else if(type == typeof(Text)) {
				field.SetValue(script, place(name).AddComponent<Text>());
			}
			else if(type == typeof(GoogleAnalyticsV4)) {
				field.SetValue(script, place(name).AddComponent<GoogleAnalyticsV4>());
			}
			else if(type == typeof(AudioClip)) {
				field.SetValue(script, new AudioClip { name = name });
			}
			else if(type == typeof(AudioClip[])) {
				// Each clip array gets five clips, named after the field with 1 to 5 appended.
				field.SetValue(script, Enumerable.Range(1, 5).Select(i => new AudioClip { name = name + i }).ToArray());
			}
			else if(type == typeof(Sprite)) {
				field.SetValue(script, new Sprite());
			}
		}
	}
}
