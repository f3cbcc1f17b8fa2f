// The start: builds the scene, then turns lines on standard input into what a player does. Frames run only
// while a line asks for time to pass (wait, tap, click), paced to the wall clock so that peers in other
// processes keep step. The game's log goes to standard output.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public static void Main()
	{
		HostScene.Build();
		string line;
		while (!Application.QuitRequested && (line = System.Console.ReadLine()) != null) HostInput.Execute(line);
		Application.Quit();
		EngineLoop.Reset();
	}
}

/// <summary>One line of player input (see README, "Start").</summary>
public static class HostInput
{
	public static void Execute(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return;
		System.Console.WriteLine("> " + line.Trim());
		try { Run(w, line.Trim()); }
		catch (Exception e) { System.Console.WriteLine("! " + (e.InnerException ?? e).Message); }
	}

	static void Run(string[] w, string line)
	{
		string rest = w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
		switch (w[0])
		{
			case "key": Input.SetKey(Key(w[2]), w[1] == "down"); break;
			case "tap": Input.SetKey(Key(w[1]), true); Wait(0f); Input.SetKey(Key(w[1]), false); Wait(0f); break;
			case "mouse": Input.mousePosition = new Vector3(F(w[1]), F(w[2]), 0f); break;
			case "button": Button(int.Parse(w[2]), w[1] == "down"); break;
			case "click": Button(int.Parse(w[1]), true); Wait(0f); Button(int.Parse(w[1]), false); Wait(0f); break;
			case "press": Press(w[1], w.Length > 2 ? rest.Substring(w[1].Length).Trim() : null); break;
			case "hover": Hover(w[1] == "off" ? null : w[1], w.Length > 2 ? rest.Substring(w[1].Length).Trim() : null); break;
			case "text": Label(Live(w[1]), w[1]).text = w.Length > 2 ? rest.Substring(w[1].Length).Trim() : ""; break;
			case "console": DevConsole.Console.ExecuteLine(rest); break;
			case "wait": Wait(F(w[1])); break;
			case "screens": Print(string.Join(" ", Object.FindObjectsOfType<UIScreen>().Select(s => s.GetType().Name))); break;
			case "labels":
				Component c = Live(w[1]);
				foreach (FieldInfo f in c.GetType().GetFields().Where(f => f.FieldType == typeof(UILabel))) Print(f.Name + ": " + ((UILabel)f.GetValue(c)).text);
				break;
			case "texts":
				foreach (Component t in Object.FindObjectsOfType(Type.GetType(w[1] + ", Game", true)).Cast<Component>())
					Print(string.Join(" | ", t.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy).Select(l => l.text)));
				break;
			case "objects":
				foreach (Transform t in GameManager.Instance.SpawnedObjectContainer.transform)
					if (t.gameObject.activeSelf) Print(t.name + " " + t.position);
				break;
			case "drawn": foreach (var d in Graphics.Drawn) Print(d.Key.name + " " + d.Value); break;
			case "players":
				foreach (Player p in PlayerService.Instance.GetActivePlayers())
					Print(p.PlayerName + (p.IsLocalPlayer ? " (local)" : "") + (p.Controlled != null ? " ship at " + p.Controlled.transform.position : " no ship") + ", " + p.CurrentCredits + " credits");
				break;
			case "sounds":
				foreach (AudioSource a in Object.FindObjectsOfType<AudioSource>()) if (a.isPlaying && a.clip != null) Print(a.name + ": " + a.clip.name);
				break;
			case "ship":
				PlayerControllerComponent ship = PlayerService.Instance.LocalPlayer.Controlled;
				MovementComponent_Complex_Ship move = ship.GetComponent<MovementComponent_Complex_Ship>();
				Print(move.CurrentState.GetType().Name + (move.ManualThrust ? " thrust" : "") + " at " + ship.transform.position + " facing " + ship.transform.forward + " speed " + ship.rigidbody.velocity.magnitude.ToString("0.0") + " camera at " + Camera.main.transform.position);
				break;
			case "clones":
				foreach (Transform t in Live(w[1]).GetComponentsInChildren<Transform>().Skip(1).Where(t => t.name.EndsWith("(Clone)")))
					Print(t.name + " " + t.localPosition + " " + string.Join(",", t.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(l => l != "")));
				break;
			case "quit": Application.Quit(); break;
			default: Print("unknown: " + w[0]); break;
		}
	}

	/// <summary>Runs frames for the time given (at least one), in step with the wall clock.</summary>
	public static void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds / EngineLoop.DefaultStep));
		Stopwatch clock = Stopwatch.StartNew();
		for (int i = 0; i < frames && !Application.QuitRequested; i++)
		{
			EngineLoop.Step(EngineLoop.DefaultStep);
			int ahead = (int)((i + 1) * EngineLoop.DefaultStep * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
		}
	}

	static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }
	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	/// <summary>A mouse button; a press lands on the play area, which hands it to the local player's ship.</summary>
	static void Button(int button, bool down)
	{
		Input.SetMouseButton(button, down);
		Player local = PlayerService.Instance.LocalPlayer;
		if (down && local != null && local.Controlled != null) local.Controlled.OnPlayAreaMousePress();
	}

	/// <summary>A UI button: the method its scene wires to it, on the live component of that type. A method that
	/// takes the pressed entry gets the live entry whose label shows the word, else the registered prefab of that
	/// name (a piece button); otherwise the word picks among several live components by a label under them.</summary>
	static void Press(string target, string word)
	{
		string[] parts = target.Split('.');
		Type type = Type.GetType(parts[0] + ", Game", true);
		MethodInfo m = type.GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new Exception("no method " + target);
		Component[] live = Showing(type, m.GetParameters().Length > 0 ? null : word);
		if (live.Length == 0) throw new Exception("no live " + target + (word != null ? " showing " + word : ""));
		object[] args = null;
		if (m.GetParameters().Length > 0)
		{
			Type p = m.GetParameters()[0].ParameterType;
			object entry = live[0].GetComponentsInChildren<UIGrid>().SelectMany(g => g.transform.Cast<Transform>()).Where(t => t.gameObject.activeInHierarchy)
				.Select(t => p == typeof(GameObject) ? (object)t.gameObject : t.GetComponent(p)).FirstOrDefault(e => e as Object && Shows(e as GameObject ?? ((Component)e).gameObject, word))
				?? PrefabRegistryService.Instance.GetPrefabs<GameObject>().Where(g => g.name == word).Select(g => g.GetComponent(p)).FirstOrDefault(e => e);
			if (entry == null) throw new Exception("no entry showing " + word);
			args = new[] { entry };
		}
		m.Invoke(live[0], args);
	}

	static GameObject hovered;

	/// <summary>The pointer leaves the UI object it was over, then comes over the live component of that type (the
	/// word picks as for press), if one is named.</summary>
	static void Hover(string type, string word)
	{
		if (hovered) hovered.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
		hovered = null;
		if (type == null) return;
		Component[] live = Showing(Type.GetType(type + ", Game", true), word);
		if (live.Length == 0) throw new Exception("no live " + type + (word != null ? " showing " + word : ""));
		hovered = live[0].gameObject;
		hovered.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The live components of a type, those with a label under them showing the word if one is given.</summary>
	static Component[] Showing(Type type, string word) { return Object.FindObjectsOfType(type).Cast<Component>().Where(c => word == null || Shows(c.gameObject, word)).ToArray(); }

	static bool Shows(GameObject go, string word) { return go.GetComponentsInChildren<UILabel>().Any(l => l.text == word); }

	static Component Live(string typeAndField)
	{
		Type type = Type.GetType(typeAndField.Split('.')[0] + ", Game", true);
		Object found = Object.FindObjectOfType(type);
		if (found == null) throw new Exception("no live " + type.Name);
		return (Component)found;
	}

	static UILabel Label(Component c, string typeAndField) { return (UILabel)c.GetType().GetField(typeAndField.Split('.')[1]).GetValue(c); }

	static void Print(string s) { System.Console.WriteLine(s); }
}
