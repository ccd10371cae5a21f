// A plain stand-in for the engine that src/Control.cs is written for: no rendering and no physics simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2(float x, float y) {
	public float x = x, y = y;
}

public struct Vector3(float x, float y, float z = 0) {
	public float x = x, y = y, z = z;
	public static readonly Vector3 zero = new(0, 0), up = new(0, 1), down = new(0, -1), back = new(0, 0, -1), forward = new(0, 0, 1), left = new(-1, 0), right = new(1, 0);
	public float this[int i] => i == 0 ? x : i == 1 ? y : z;
	public float magnitude => (float)Math.Sqrt(Dot(this, this));
	public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
	public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => a * d;
	public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion {
	/// <summary>
	/// Holds no components in this stub, so identity is all zeros and rotations carry nothing,
	/// unlike Unity, where identity is (0, 0, 0, 1).
	/// </summary>
	public static readonly Quaternion identity;
}

public struct Color(float r, float g, float b, float a = 1) {
	public float r = r, g = g, b = b, a = a;
	public static readonly Color blue = new(0, 0, 1);
	public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
}

public struct Rect(float x, float y, float width, float height) {
	public float x = x, y = y, width = width, height = height;
	public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
}

public static class Mathf {
	public static float Abs(float f) => Math.Abs(f);
	public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
	public static float Round(float f) => (float)Math.Round(f);
}

public static class Time {
	public static float time;
}

public static class Screen {
	public static int width = 800, height = 600;
}

public class Object {
	public virtual string name { get; set; }
	internal bool destroyed;
	internal float doom = float.PositiveInfinity;
	public static implicit operator bool(Object o) => o is not null && !(o is Component c ? c.gameObject : o).destroyed;
	/// <summary>
	/// Unlike Unity, this copy ignores the rotation argument and clones no child objects.
	/// </summary>
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		var p = (GameObject)original;
		var g = new GameObject(p.name + "(Clone)") { tag = p.tag, layer = p.layer };
		g.components.AddRange(p.components.Skip(1).Select(c => c.Copy(g)));
		if (g.renderer) g.renderer.material = new Material { color = p.renderer.material.color };
		g.transform.position = position;
		return g;
	}
	public static void Destroy(Object obj, float t = 0) => obj.doom = Time.time + t;
}

public class GameObject : Object {
	public static List<GameObject> scene = new();
	internal List<Component> components = new();
	public string tag = "Untagged";
	public int layer;
	public Transform transform;
	bool activeSelf = true;
	public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); scene.Add(this); }
	public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
	public void SetActive(bool value) => activeSelf = value;
	public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; components.Add(c); return c; }
	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public Rigidbody rigidbody => GetComponent<Rigidbody>();
	public Renderer renderer => GetComponent<Renderer>();
	public Collider collider => GetComponent<Collider>();
	public static GameObject Find(string name) => scene.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
	public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
	public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
}

public class Component : Object {
	public GameObject gameObject;
	public Transform transform => gameObject.transform;
	public override string name { get => gameObject.name; set => gameObject.name = value; }
	public string tag => gameObject.tag;
	public Camera camera => gameObject.GetComponent<Camera>();
	public AudioSource audio => gameObject.GetComponent<AudioSource>();
	public Rigidbody rigidbody => gameObject.rigidbody;
	public Renderer renderer => gameObject.renderer;
	public Collider collider => gameObject.collider;
	internal Component Copy(GameObject g) { var c = (Component)MemberwiseClone(); c.gameObject = g; return c; }
}

public class MonoBehaviour : Component {
	internal bool started;
	internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class Transform : Component {
	public Transform parent;
	public Vector3 localPosition, forward = Vector3.forward;
	public Quaternion rotation, localRotation;
	/// <summary>
	/// World position is the parent's position plus the local offset, ignoring the parent's
	/// rotation and scale, unlike Unity.
	/// </summary>
	public Vector3 position {
		get => parent ? parent.position + localPosition : localPosition;
		set => localPosition = parent ? value - parent.position : value;
	}
	/// <summary>
	/// Moves the position only and leaves forward unchanged, unlike Unity, which also turns the
	/// transform.
	/// </summary>
	public void RotateAround(Vector3 point, Vector3 axis, float angle) {
		float a = angle * (float)Math.PI / 180, cos = (float)Math.Cos(a);
		Vector3 k = axis.normalized, v = position - point;
		position = point + v * cos + Vector3.Cross(k, v) * (float)Math.Sin(a) + k * (Vector3.Dot(k, v) * (1 - cos));
	}
	public void LookAt(Transform target) => forward = (target.position - position).normalized;
}

public struct Ray(Vector3 origin, Vector3 direction) {
	public Vector3 origin = origin, direction = direction.normalized;
}

public class Camera : Component {
	public float fieldOfView = 60;
	Vector3 right => Vector3.Cross(Vector3.up, transform.forward).normalized;
	Vector3 up => Vector3.Cross(transform.forward, right);
	float focal => Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360);
	public Ray ScreenPointToRay(Vector3 p) => new(transform.position, transform.forward + right * ((p.x - Screen.width / 2f) / focal) + up * ((p.y - Screen.height / 2f) / focal));
	public Vector3 WorldToScreenPoint(Vector3 p) {
		var d = p - transform.position;
		float z = Vector3.Dot(d, transform.forward);
		return new Vector3(Screen.width / 2f + Vector3.Dot(d, right) / z * focal, Screen.height / 2f + Vector3.Dot(d, up) / z * focal, z);
	}
}

/// <summary>
/// Every collider here is an axis-aligned box of the given size; Unity's colliders have their own
/// shapes and follow the object's rotation.
/// </summary>
public class Collider : Component {
	public Vector3 size = new Vector3(1, 1, 1);
	public bool enabled = true;
	internal float Distance(Vector3 p) {
		float s = 0;
		for (int i = 0; i < 3; i++) s += (float)Math.Pow(Math.Max(Math.Abs(p[i] - transform.position[i]) - size[i] / 2, 0), 2);
		return (float)Math.Sqrt(s);
	}
	// Where the ray enters the box (0 from inside; the faces count as inside), else infinity.
	internal float Hit(Ray r) {
		float near = 0, far = float.PositiveInfinity;
		for (int i = 0; i < 3; i++) {
			float o = r.origin[i], d = r.direction[i], lo = transform.position[i] - size[i] / 2 - o, hi = lo + size[i];
			if (d != 0) {
				near = Math.Max(near, Math.Min(lo / d, hi / d));
				far = Math.Min(far, Math.Max(lo / d, hi / d));
			} else if (lo > 0 || hi < 0) return float.PositiveInfinity;
		}
		return near <= far ? near : float.PositiveInfinity;
	}
}

public struct RaycastHit {
	public Collider collider;
	public Transform transform => collider.transform;
}

public static class Physics {
	static IEnumerable<Collider> colliders(int layerMask) => GameObject.scene.Where(g => g.activeInHierarchy && g.collider?.enabled == true && (layerMask >> g.layer & 1) == 1).Select(g => g.collider);
	/// <summary>
	/// A ray that starts inside or on a collider hits it at distance 0 here, unlike Unity's
	/// Raycast, which does not report colliders the ray starts inside.
	/// </summary>
	public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) {
		hit = new RaycastHit { collider = colliders(layerMask).Where(c => c.Hit(ray) <= maxDistance).MinBy(c => c.Hit(ray)) };
		return hit.collider;
	}
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
	public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;
	public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => colliders(layerMask).Where(c => c.Distance(position) < radius).ToArray();
}

public enum ForceMode { VelocityChange }

public class Rigidbody : Component {
	public bool isKinematic;
	public Vector3 velocity;
	/// <summary>
	/// Empty here: bodies never sleep or move, since velocity is stored but never applied.
	/// </summary>
	public void WakeUp() { }
	/// <summary>
	/// Ignores the upwards modifier and changes kinematic bodies too, unlike Unity, where kinematic
	/// bodies take no force.
	/// </summary>
	public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode) {
		var d = transform.position - explosionPosition;
		velocity += d.normalized * (explosionForce * Math.Max(0, 1 - d.magnitude / explosionRadius));
	}
}

public class Material {
	public Color color;
}

public class Renderer : Component {
	public bool enabled = true;
	public Material material = new();
}

public class AudioClip : Object { }

public class AudioSource : Component {
	public static List<string> played = new();
	public void PlayOneShot(AudioClip clip) => played.Add(clip.name);
}

public enum TouchPhase { Began, Moved }

public struct Touch {
	public TouchPhase phase;
	public Vector2 position, deltaPosition;
	public int tapCount;
}

public static class Input {
	public static Touch[] touches = [];
	public static int touchCount => touches.Length;
}

public class Event {
	public static Event current = new();
	public Vector2 mousePosition => new(Input.touches[0].position.x, Screen.height - Input.touches[0].position.y);
}

public class Texture2D(int width, int height) : Object {
	public int width = width, height = height;
	Color[] pixels = new Color[width * height];
	public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
	public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
}

public class GUIStyleState {
	public Texture2D background;
}

public class GUIStyle {
	public string name;
	public int fontSize;
	public float fixedWidth, fixedHeight;
	public GUIStyleState normal = new();
}

public class GUISkin {
	public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalSlider" }, horizontalSliderThumb = new GUIStyle();
}

public static class GUI {
	public static GUISkin skin = new();
	public static Color backgroundColor;
	public static List<(string name, Rect rect)> drawn = new();
	public static List<string> labels = new();
	internal static bool used, repaint;
	// The first pass hands the touch to the first control that takes it; the second repaints.
	static bool touched(string name, Rect r, bool began) {
		if (repaint) drawn.Add((name, r));
		bool hit = !used && Input.touchCount > 0 && (!began || Input.touches[0].phase == TouchPhase.Began) && r.Contains(Event.current.mousePosition);
		used |= hit;
		return hit;
	}
	/// <summary>
	/// Fires when the touch begins, unlike Unity's GUI.Button, which fires on release.
	/// </summary>
	public static bool Button(Rect position, string text, GUIStyle style) => touched(style?.name ?? text, position, true);
	public static bool RepeatButton(Rect position, string text, GUIStyle style) => touched(style?.name ?? text, position, false);
	public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) =>
		touched(skin.horizontalSlider.name, position, false) ? leftValue + (Event.current.mousePosition.x - position.x) / position.width * (rightValue - leftValue) : value;
	public static void Label(Rect position, string text, GUIStyle style) {
		if (repaint) labels.Add(text);
	}
}

public static class Resources {
	public static Dictionary<string, Object> assets = new();
	public static Object Load(string path) => assets.GetValueOrDefault(path);
}

public static class Application {
	public static int loadedLevel;
	public static Action level;
	static bool load;
	public static void LoadLevel(int index) { loadedLevel = index; load = true; }
	public static bool Frame(float seconds) {
		GUI.drawn.Clear();
		GUI.labels.Clear();
		AudioSource.played.Clear();
		var scripts = GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		foreach (var s in scripts.Where(s => !s.started)) {
			s.started = true;
			s.Call("Start");
		}
		scripts.ForEach(s => s.Call("Update"));
		foreach (bool pass in new[] { false, true }) {
			GUI.used = GUI.repaint = pass;
			scripts.ForEach(s => s.Call("OnGUI"));
		}
		GameObject.scene.RemoveAll(g => g.destroyed = load || g.doom <= Time.time + seconds);
		Time.time += seconds;
		if (!load) return false;
		load = false;
		level();
		return true;
	}
}
