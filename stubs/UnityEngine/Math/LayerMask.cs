// Stand-in for UnityEngine.LayerMask: layer bit masks and the project's layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int mask;
		public int value { get => mask; set => mask = value; }
		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

		// Unity's built-in layers; any other name takes the next free layer from 8 on first ask (the TagManager's part).
		static readonly Dictionary<string, int> layers = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
		static readonly string[] names = new string[32];
		static LayerMask() { foreach (var p in layers) names[p.Value] = p.Key; }
		public static int NameToLayer(string layerName)
		{
			if (layers.TryGetValue(layerName, out int l)) return l;
			l = Array.IndexOf(names, null, 8);
			if (l < 0) return -1;
			names[l] = layerName;
			return layers[layerName] = l;
		}
		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
