/*
 * Shows or hides GameObjects and enables or disables Behaviours according to the input type
 * RewiredInputAdapter reports. Each entry applies to the required type, or to every other type
 * when changeToRequiredNotInput is set. It listens only while enabled and, on enable, applies
 * again only the first time or if the type changed in the meantime.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ShowIfInput : MonoBehaviour
{
	[SerializeField] private InputData[] inputData;
	private RewiredInputAdapter.InputType currentInputType;
	private bool didFirstInit;

	private void OnEnable()
	{
		RewiredInputAdapter.delegate_OnInputTypeChange += OnInputTypeChange;
		if (!didFirstInit || currentInputType != RewiredInputAdapter.getCurrentInputType)
		{
			didFirstInit = true;
			OnInputTypeChange(RewiredInputAdapter.getCurrentInputType);
		}
	}
	private void OnDisable()
	{
		RewiredInputAdapter.delegate_OnInputTypeChange -= OnInputTypeChange;
	}
	private void OnInputTypeChange(RewiredInputAdapter.InputType newType)
	{
		foreach(var input in inputData)
		{
			// With required type X, a false flag shows the targets only for X, while a true flag
			// shows them for any type but X.
			bool show = (newType != input.requiredInputType && input.changeToRequiredNotInput) || (newType == input.requiredInputType && !input.changeToRequiredNotInput);

			if (input.gameObjects.Length > 0)
			{
				foreach(GameObject go in input.gameObjects)
					go.SetActive(show);
			}
			if (input.component.Length > 0)
			{
				foreach(Behaviour b in input.component)
					b.enabled = show;
			}
		}
		currentInputType = newType;
	}

	[System.Serializable]
	private struct InputData
	{
		public RewiredInputAdapter.InputType requiredInputType;
		public bool changeToRequiredNotInput;
		public GameObject[] gameObjects;
		public Behaviour[] component;
	}
}
