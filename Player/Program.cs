using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The start: `dotnet run --project Player`. Standard input is the input device, one line a step; standard output the display.
public static class Program
{
	public static int Main()
	{
		var host = new Host(GameWorld.Build(Application.persistentDataPath, "Main Menu Scene"), Console.WriteLine);
		for (string line; (line = Console.ReadLine()) != null;)
			if (!host.Feed(line)) break;
		EngineLoop.Quit();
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

	// `Action [value] [frames]`: hold the action at value (default 1) for frames (default 1), then release it;
	// an empty line runs one frame; `quit` ends. Returns false on quit.
	public bool Feed(string line)
	{
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length > 0 && w[0] == "quit") return false;
		float value = w.Length > 1 ? float.Parse(w[1], CultureInfo.InvariantCulture) : 1;
		int frames = w.Length > 2 ? int.Parse(w[2]) : 1;
		if (w.Length > 0) { HostInput.SetAxis(w[0], value); HostInput.SetButton(w[0], value != 0); }
		for (int i = 0; i < frames; i++) EngineLoop.Step();
		if (w.Length > 0) { HostInput.SetAxis(w[0], 0); HostInput.SetButton(w[0], false); }
		Show();
		return true;
	}

	void Show()
	{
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
			Put("menu", menu.getIsMenuOpen ? menu.getCanvasTransform.GetComponentsInChildren<Transform>().Skip(1).First(t => t.name.EndsWith(" Panel")).name : "closed");
		}
		else { shown.Remove("player"); shown.Remove("menu"); } // the main menu: its frames show as texts
		foreach (var t in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Concat<Component>(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()))
			Put("text " + t.name, t is TMPro.TMP_Text m ? m.text : ((UnityEngine.UI.Text)t).text);
	}

	void Put(string what, string now)
	{
		if (shown.TryGetValue(what, out var was) ? was == now : string.IsNullOrEmpty(now)) return;
		shown[what] = now;
		print(what + ": " + now);
	}
}
