// The host's part: builds the level in code and feeds src/Control.cs touches typed one per line, one frame each.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Host {
	static Camera view;
	static GameObject explosion;

	public static void Main() {
		Console.WriteLine(Begin());
		for (string line; (line = Console.ReadLine()) != null;) Console.WriteLine(Do(line));
	}

	/// <summary>
	/// Must run before Do: it sets the invariant culture so parsed floats and dumped vectors use
	/// dots, registers the prefabs in Resources before the scene list is cleared, points
	/// Application.level at Level so a level load rebuilds the same layout, and returns the screen
	/// after one 0.02 s frame.
	/// </summary>
	public static string Begin() {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Resources.assets["Cube"] = Block("Cube", "Player");
		Resources.assets["bomb"] = Block("bomb", "bomb");
		explosion = new GameObject("explosion");
		Resources.assets["click"] = new AudioClip { name = "click" };
		Resources.assets["move"] = new AudioClip { name = "move" };
		Application.level = Level;
		GameObject.scene.Clear(); // the prefabs stay out of the scene
		Level();
		return Frame(0.02f);
	}

	static GameObject Block(string name, string tag) {
		var g = new GameObject(name) { tag = tag };
		g.AddComponent<Collider>();
		g.AddComponent<Rigidbody>().isKinematic = true;
		g.AddComponent<Renderer>().material.color = Color.blue;
		return g;
	}

	static void Level() {
		new GameObject("ground") { layer = 2 }.AddComponent<Collider>().size = new(40, 1, 40);
		var cube0 = Block("cube0", "Player");
		cube0.transform.position = Vector3.up;
		var arrows = new GameObject("arrows");
		arrows.transform.parent = cube0.transform;
		foreach (var (name, at) in new[] { ("zm", Vector3.back), ("zp", Vector3.forward), ("xm", Vector3.left), ("xp", Vector3.right) }) {
			var arrow = new GameObject(name) { layer = 8 };
			arrow.AddComponent<Collider>();
			arrow.transform.parent = arrows.transform;
			arrow.transform.localPosition = at;
		}
		var camera = new GameObject("Main Camera");
		camera.transform.position = new(0, 8.2f, -5.4f);
		view = camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		var script = camera.AddComponent<control>();
		// Each public GUIStyle field of control gets a style named after the field, and GUI
		// records drawn controls under their style name, so press NAME can find a button by its
		// field name.
		foreach (var field in typeof(control).GetFields().Where(f => f.FieldType == typeof(GUIStyle))) field.SetValue(script, new GUIStyle { name = field.Name });
		script.last = cube0.transform;
		script.arrows = arrows;
		script.projector = new GameObject("projector");
		script.explosion = explosion;
		var picker = script.colorPicker.normal.background = new Texture2D(64, 64);
		// Pixel (x, y) holds red x/63 and green y/63, so pixel (16, 48) is about (0.25, 0.76,
		// 0.5).
		for (int x = 0; x < 64; x++) for (int y = 0; y < 64; y++) picker.SetPixel(x, y, new Color(x / 63f, y / 63f, 0.5f));
		script.slider = script.thumb = new Texture2D(1, 1);
	}

	public static string Do(string line) {
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float Number(int i, float otherwise) => words.Length > i && float.TryParse(words[i], out var n) ? n : otherwise;
		// Tap takes y measured from the top, as GUI rectangles are, and flips it into touch space,
		// where y grows upward; its tap count is word 3 for tap and word 2 for press, and defaults
		// to 1.
		Touch Tap(float x, float y) => new Touch { phase = TouchPhase.Began, position = new(x, Screen.height - y), tapCount = (int)Number(words[0] == "tap" ? 3 : 2, 1) };
		switch (words.FirstOrDefault()) {
		case "tap" when words.Length > 2:
			return Frame(0.02f, Tap(Number(1, 0), Number(2, 0)));
		case "swipe" when words.Length > 2:
			return Frame(0.02f, new Touch { phase = TouchPhase.Moved, position = new(Screen.width / 2, Screen.height / 2), deltaPosition = new(Number(1, 0), Number(2, 0)) });
		case "wait":
			return Frame(Number(1, 0.02f));
		case "press" when words.Length > 1:
			// The newest control drawn with that name wins; a name not drawn in the last frame
			// yields the default tuple, whose zero width sends the search on to scene objects.
			var (_, r) = GUI.drawn.LastOrDefault(d => d.name == words[1]);
			if (r.width > 0) return Frame(0.02f, Tap(r.x + r.width / 2, r.y + r.height / 2));
			var target = GameObject.Find(words[1]);
			if (!target) return "no control or object is named " + words[1];
			// WorldToScreenPoint measures y upward, so it is flipped back to the top-down form
			// that Tap expects.
			var point = view.WorldToScreenPoint(target.transform.position);
			return Frame(0.02f, Tap(point.x, Screen.height - point.y));
		}
		return "commands: tap X Y [N], swipe DX DY, press NAME [N], wait [S]";
	}

	/// <summary>
	/// Touches go only to the first frame; when that frame loads a level, Application.Frame returns
	/// true and touchless frames follow until one passes without a load, so the dump shows the
	/// fresh level.
	/// </summary>
	static string Frame(float seconds, params Touch[] touches) {
		Input.touches = touches;
		while (Application.Frame(seconds)) Input.touches = [];
		var screen = $"camera {view.transform.position}\n";
		foreach (var g in GameObject.scene.Where(g => g.activeInHierarchy)) {
			screen += $"{g.name} {g.tag} {g.layer} {g.transform.position}";
			if (g.renderer) screen += g.renderer.enabled ? $" {g.renderer.material.color}" : " hidden";
			if (g.rigidbody) screen += (g.rigidbody.isKinematic ? " kinematic " : " free ") + g.rigidbody.velocity;
			screen += "\n";
		}
		return screen + "controls: " + string.Join(" ", GUI.drawn.Select(d => d.name)) + "\nlabels: " + string.Join(" | ", GUI.labels) + "\nsounds: " + string.Join(" ", AudioSource.played);
	}
}
