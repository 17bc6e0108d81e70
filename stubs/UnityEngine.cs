// Stand-in for the Unity engine: the members the game's scripts call, and a frame step for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	// The host's part: the loaded scene's objects and the frame step
	public static class Engine {
		public static List<GameObject> objects = new List<GameObject>();
		public static Action<int> builder; // builds the scene of a build index
		public static event Action betweenFrames;
		public static int sceneIndex = -1;
		internal static List<Timer> timers = new List<Timer>();
		static int pending = -1;
		static bool inFrame = false;

		public static void step(float deltaTime) {
			betweenFrames?.Invoke();
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			inFrame = true;
			List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
			foreach(MonoBehaviour behaviour in behaviours) {
				if(!behaviour.started && behaviour.gameObject.activeInHierarchy) {
					behaviour.started = true;
					behaviour.send("Start");
				}
			}
			foreach(MonoBehaviour behaviour in behaviours) {
				if(behaviour.started && behaviour.gameObject.activeInHierarchy) {
					behaviour.send("Update");
				}
			}
			// Due InvokeRepeating calls and coroutines
			foreach(Timer timer in timers.ToList()) {
				if(timer.at <= Time.time && timers.Contains(timer)) {
					float next = timer.run();
					timer.at = Time.time + next;
					if(next < 0) {
						timers.Remove(timer);
					}
				}
			}
			foreach(GameObject shown in objects.Where(o => !o.seen && o.activeInHierarchy && o.GetComponent<SpriteRenderer>() != null).ToList()) {
				shown.seen = true;
				shown.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.send("OnBecameVisible"));
			}
			inFrame = false;
			Input.keyDown = KeyCode.None;
			if(pending >= 0) {
				load(pending);
			}
		}

		// A load asked for during a frame happens at its end
		public static void load(int index) {
			if(inFrame) {
				pending = index;
				return;
			}
			pending = -1;
			objects.Clear();
			timers.Clear();
			sceneIndex = index;
			builder(index);
		}
	}

	class Timer {
		public MonoBehaviour owner;
		public bool invoke;
		public float at;
		public Func<float> run; // seconds to the next run, below 0 when done
	}

	public class Object {
		public string name;

		public static T FindObjectOfType<T>() where T : Component {
			return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class GameObject : Object {
		public List<Component> components = new List<Component>();
		public Transform transform;
		public bool activeSelf = true;
		internal bool seen = false;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Transform parent;
		// Parents stay at the origin, so the world position is the local one
		public Vector3 position { get => localPosition; set => localPosition = value; }
	}

	public class MonoBehaviour : Component {
		internal bool started = false;

		internal void send(string message) {
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Engine.timers.Add(new Timer { owner = this, invoke = true, at = Time.time + time, run = () => { send(methodName); return repeatRate; } });
		}

		public void CancelInvoke() {
			Engine.timers.RemoveAll(t => t.owner == this && t.invoke);
		}

		// Runs to the first yield, then resumes each frame or when its WaitForSeconds is up
		public Coroutine StartCoroutine(IEnumerator routine) {
			// Anything but WaitForSeconds gives a wait of 0, so a routine started from Start or
			// Update resumes later in that same step, where Unity waits for the next frame.
			Func<float> resume = () => routine.MoveNext() ? (routine.Current as WaitForSeconds)?.seconds ?? 0 : -1;
			float wait = resume();
			if(wait >= 0) {
				Engine.timers.Add(new Timer { owner = this, at = Time.time + wait, run = resume });
			}
			return new Coroutine();
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public class Coroutine {
	}

	public class WaitForSeconds {
		public float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z = 0) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Math.Clamp(t, 0, 1);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Exact comparison of each part, where Unity counts vectors within a tiny distance as
		/// equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object other) => other is Vector3 v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
	}

	public static class Time {
		public static float deltaTime, time;
		public static int frameCount;
	}

	public static class Screen {
		/// <summary>
		/// Fixed size, unlike Unity, where it follows the device or window.
		/// </summary>
		public static int width = 720, height = 1280;
	}

	// Orthographic, at the origin
	public class Camera {
		public static Camera main = new Camera();
		public float orthographicSize = 5;

		/// <summary>
		/// Ignores z and any camera transform, as for a camera fixed at the origin; Unity uses the
		/// camera's position.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float unit = 2 * orthographicSize / Screen.height;
			return new Vector3((position.x - Screen.width / 2f) * unit, (position.y - Screen.height / 2f) * unit);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			return new Ray { origin = ScreenToWorldPoint(position) };
		}
	}

	public struct Ray {
		public Vector3 origin;
	}

	public struct RaycastHit2D {
		public Collider2D collider;
	}

	// A box round its object's position
	public class Collider2D : Component {
		public Vector2 size = new Vector2(1, 1);
	}

	public static class Physics2D {
		public static RaycastHit2D GetRayIntersection(Ray ray) {
			foreach(GameObject o in Engine.objects) {
				Collider2D box = o.GetComponent<Collider2D>();
				Vector3 at = o.transform.position;
				// Takes the first active box in object order that holds the ray's origin, ignoring
				// its direction; Unity returns the first hit along the ray.
				if(box != null && o.activeInHierarchy && Math.Abs(ray.origin.x - at.x) <= box.size.x / 2 && Math.Abs(ray.origin.y - at.y) <= box.size.y / 2) {
					return new RaycastHit2D { collider = box };
				}
			}
			return new RaycastHit2D();
		}
	}

	public enum KeyCode { None, Escape }

	public enum TouchPhase { Began, Moved, Ended }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// Set by the host
	public static class Input {
		public static Touch[] touches = new Touch[0];
		public static Vector3 mousePosition;
		public static KeyCode keyDown = KeyCode.None; // this frame's key

		public static int touchCount => touches.Length;

		public static bool GetKeyDown(KeyCode key) {
			// Only the one key the host set for this frame can be down.
			return key == keyDown;
		}
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Component {
		/// <summary>
		/// Prints the clip's name instead of playing it.
		/// </summary>
		public void PlayOneShot(AudioClip clip) {
			Console.WriteLine("Sound: " + clip.name);
		}
	}

	public struct Bounds {
		public Vector3 size;
	}

	// Blank placeholder
	public class Sprite : Object {
		public Bounds bounds;
	}

	public class SpriteRenderer : Component {
		public Sprite sprite = new Sprite();
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key) {
			// Kept in memory only, unlike Unity's PlayerPrefs, which persist between runs.
			return ints.GetValueOrDefault(key);
		}

		public static void SetInt(string key, int value) {
			ints[key] = value;
		}
	}

	public static class Random {
		static System.Random source = new System.Random();

		public static int Range(int min, int max) {
			return source.Next(min, max);
		}
	}

	public static class Application {
		public static void LoadLevel(int index) {
			Engine.load(index);
		}
	}
}

namespace UnityEngine.SceneManagement {

	public struct Scene {
		public int buildIndex;
	}

	public static class SceneManager {
		public static void LoadScene(int index) {
			Engine.load(index);
		}

		public static Scene GetActiveScene() {
			return new Scene { buildIndex = Engine.sceneIndex };
		}
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text = "";
	}
}
