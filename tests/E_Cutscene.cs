/*
 * Runs a two-item scripted cutscene from the player's interaction to its end. Item builds the
 * handler's non-public nested CutsceneItem by reflection, giving it a wait and an event. The test
 * puts the items, a bind point and a trigger collider on an inactive object before activating it.
 * Timed steps then check the camera targets, the input lock, the player's move to the bind point
 * and the "Dont Respawn" flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class E_Cutscene
{
	static readonly List<string> errors = new List<string>();
	static E_Cutscene() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	// A cutscene item as the scene's inspector holds it: a wait, then its event.
	static object Item(float wait, UnityAction action)
	{
		// The nested type is not public, so it is found by name with BindingFlags.NonPublic and
		// created through Activator.
		var item = Activator.CreateInstance(typeof(CutsceneHandler).GetNestedType("CutsceneItem", BindingFlags.NonPublic));
		var e = new UnityEvent();
		e.AddListener(action);
		SceneLoader.Set(item, "waitTime", wait);
		SceneLoader.Set(item, "action", e);
		return item;
	}

	[Fact]
	public void E16_ScriptedCutscene()
	{
		EngineLoop.Reset(); errors.Clear();
		var w = GameWorld.Build();
		var go = new GameObject("Cutscene");
		go.SetActive(false);
		go.transform.position = w.player.transform.position + Vector3.right * 0.5f;
		go.AddComponent<BoxCollider>();
		var cs = go.AddComponent<CutsceneHandler>();
		var bind = new GameObject("Bind").transform;
		bind.position = w.player.transform.position + Vector3.right * 2;
		var focus = new GameObject("Focus").transform;
		int fired = 0;
		// The array has the nested element type rather than object so that it fits the handler's
		// field. The items fire in index order, after waits of 0.5 s and then 1 s.
		var items = Array.CreateInstance(typeof(CutsceneHandler).GetNestedType("CutsceneItem", BindingFlags.NonPublic), 2);
		items.SetValue(Item(0.5f, () => { fired++; cs.NewCameraTarget(focus); cs.FlagAskDontRespawn(); }), 0);
		items.SetValue(Item(1f, () => { fired++; cs.EndCutscene(); }), 1);
		SceneLoader.Set(cs, "cutsceneItems", items);
		SceneLoader.Set(cs, "bindPoints", new[] { bind });
		go.SetActive(true);
		EngineLoop.Run(10);
		Assert.Same(cs, InteractionHandler.instance.getCurrentInteractable);

		HostInput.SetButton("Interact", true);
		EngineLoop.Step();
		HostInput.SetButton("Interact", false);
		// 70 steps after the interaction, input is hard-blocked and the cutscene object is a
		// camera target. 100 steps later the first item has fired, the focus is a target and the
		// player is within 0.06 of the bind point.
		EngineLoop.Run(70);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.Contains(ProCamera2D.Instance.CameraTargets, t => t.TargetTransform == go.transform);
		EngineLoop.Run(100);
		Assert.Equal(1, fired);
		Assert.Contains(ProCamera2D.Instance.CameraTargets, t => t.TargetTransform == focus);
		Assert.True(Mathf.Abs(w.player.transform.position.x - bind.position.x) < 0.06f);
		EngineLoop.Run(70);
		Assert.Equal(2, fired);
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		// The cutscene object leaves the camera targets some time after EndCutscene; the test
		// allows 130 steps before checking.
		EngineLoop.Run(130);
		Assert.DoesNotContain(ProCamera2D.Instance.CameraTargets, t => t.TargetTransform == go.transform);
		Assert.Equal(1, go.GetComponent<Syncer>().GetFlagValue("Dont Respawn"));
		Assert.Empty(errors);
	}
}
