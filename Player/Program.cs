using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

// The start: `dotnet run --project Player`. Standard input is the input device, one line a step; standard output the display.
public static class Program
{
	public static int Main()
	{
		var host = new Host(GameWorld.Build(Application.persistentDataPath, "Main Menu Scene"), Console.WriteLine);
		for (string line; (line = Console.ReadLine()) != null;)
			if (!host.Feed(line)) break;
		// The engine is quit only if the game has not already quit.
		if (!EngineLoop.quitRequested) EngineLoop.Quit(); // unless the game quit itself (Application.Quit)
		return 0;
	}
}

// The host's part: turns a line into input held for some frames, and prints what a player sees change.
public sealed class Host
{
	public readonly GameWorld world;
	readonly Action<string> print;
	readonly Dictionary<string, string> shown = new();

	public Host(GameWorld world, Action<string> print)
	{
		this.world = world;
		this.print = print;
		Show();
	}

	// `Action [value] [frames]`: hold the action at value (default 1) for frames (default 1), then release it; several parts
	// joined by ` + ` are pressed together, each released after its own frames, and the step runs until the longest ends;
	// `click NAME [right]` clicks the first active object of that name, then runs one frame;
	// an empty line runs one frame; `quit` ends. Returns false on quit, and once the game has quit (Application.Quit).
	public bool Feed(string line)
	{
		// Only the first word is checked, so "quit now" also quits.
		if (line.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() == "quit") return false;
		if (line.StartsWith("click "))
		{
			var name = line.Substring(6).Trim();
			// A name that itself ends in " right" is read as a right click on the shorter name.
			bool right = name.EndsWith(" right");
			if (right) name = name.Substring(0, name.Length - 6);
			var target = GameObject.Find(name);
			if (target) EventSystemHost.Click(target, right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
			else print("nothing active is named " + name);
			EngineLoop.Step();
			Show();
			return !EngineLoop.quitRequested;
		}
		(string action, float value, int frames)[] parts;
		try
		{
			// "jump 1 3 + left 0.5" gives jump at 1 for 3 frames and left at 0.5 for 1 frame.
			parts = line.Split(" + ").Select(p => p.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0)
				.Select(w => (action: w[0], value: w.Length > 1 ? float.Parse(w[1], CultureInfo.InvariantCulture) : 1, frames: w.Length > 2 ? int.Parse(w[2]) : 1)).ToArray();
		}
		catch (Exception e) when (e is FormatException || e is OverflowException)
		{
			print("not a step: " + line);
			return !EngineLoop.quitRequested;
		}
		foreach (var p in parts) Hold(p.action, p.value);
		// For the example above, left is released at i 1 and jump at i 3, and frames run for i 0
		// to 2. A part with 0 frames is released before any frame runs. An empty line runs one
		// frame.
		for (int i = 0, last = parts.Length > 0 ? parts.Max(p => p.frames) : 1; i <= last; i++)
		{
			foreach (var p in parts) if (p.frames == i) Hold(p.action, 0);
			// Stepping stops as soon as the game asks to quit.
			if (i < last && !EngineLoop.quitRequested) EngineLoop.Step();
		}
		Show();
		return !EngineLoop.quitRequested;

		// Each action is set as both axis and button, and a value of 0 releases the button.
		static void Hold(string action, float value) { HostInput.SetAxis(action, value); HostInput.SetButton(action, value != 0); }
	}

	void Show()
	{
		if (EngineLoop.pendingOperations) EngineLoop.Step(); // a scene load the step started (choosing a character) ends the step
		var p = world.player;
		if (p)
		{
			// A Game just loaded from the main menu runs its opening first, as GameWorld.Build does.
			if (!shown.ContainsKey("player")) world.Open();
			var a = Character_CustomModule_PlayerAttributesHandler.instance;
			var d = p.getCharacterData;
			Put("player", string.Format(CultureInfo.InvariantCulture, "at ({0:0.00}, {1:0.00}) {2}, {3}, HP {4:0}/{5:0}, stamina {6:0}/{7:0}, breath {8:0.##}, ardor {9}",
				p.transform.position.x, p.transform.position.y, p.getIsAlive ? "alive" : "dead", p.onGround ? "on ground" : "in the air",
				d.currentHitPoints, d.maximumHitPoints, a.currentStaminaPoints, a.getMaximumStaminaPoints, a.breath, a.ardor));
			var menu = GUI_ControlPanel.instance;
			// Skip(1) drops the canvas itself. An open menu needs a descendant ending in " Panel",
			// or First throws.
			Put("menu", menu.getIsMenuOpen ? menu.getCanvasTransform.GetComponentsInChildren<Transform>().Skip(1).First(t => t.name.EndsWith(" Panel")).name : "closed");
		}
		else if (shown.ContainsKey("player")) shown.Clear(); // the Game left for the main menu (its frames show as texts) or the credits: their texts show whole
		foreach (var t in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Concat<Component>(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()))
			Put("text " + t.name, t is TMPro.TMP_Text m ? m.text : ((UnityEngine.UI.Text)t).text);
	}

	void Put(string what, string now)
	{
		// Only changes print; a key first seen with empty text prints nothing.
		if (shown.TryGetValue(what, out var was) ? was == now : string.IsNullOrEmpty(now)) return;
		shown[what] = now;
		print(what + ": " + now);
	}
}
