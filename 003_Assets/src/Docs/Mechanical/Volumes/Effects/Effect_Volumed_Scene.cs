/*
 * Keeps every live scene volume in a static list so that GetSceneVolumesAtPoint can return those
 * with positive influence at a point. Registered togglers gate the volume, which stays enabled
 * while any toggler reports true. SetTogglerValue calls ForceUpdate on each switch. While the
 * volume is disabled and not forced, Update deactivates the game object, and only the forceUpdate
 * setter or a toggler turning on brings it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class Effect_Volumed_Scene : Effect_Volumed_Base
{
    [SerializeField]
    private string sceneName;
    [SerializeField]
    private string scenePath;
    [SerializeField]
    private bool isBackground;

    public string getSceneName => sceneName;
    public string getScenePath => scenePath;
    public bool getIsBackground => isBackground;
	
    private static List<Effect_Volumed_Scene> allVolumedScenes = new List<Effect_Volumed_Scene>();


	Dictionary<Volume_VolumedScenesToggler, bool> togglers;
    
    protected override Color outerBoxColor => new Color(1f, 0.5f, 0.8f, 0.02f);
    protected override Color innerBoxColor => new Color(1f, 0.5f, 0.6f, 0.04f);
    float whileEnabledLastInfluenceUpdateForce = 10f;
    private bool isVolumeEnabled = true;

    protected override bool forceUpdate
    {
        get 
        {
            return base.forceUpdate; 
        }
        set
        {
            base.forceUpdate = value;

            if (value == true)
            {
                if (gameObject.activeSelf == false)
                    gameObject.SetActive(true);
            }
        }
    }

    bool usingToggler;

    bool didUpdateLogo;

    public void RegisterToggler(Volume_VolumedScenesToggler toggler)
    {
        if (usingToggler == false)
        {
            usingToggler = true;
            // The dictionary is created only here, so SetTogglerValue needs a prior registration,
            // and Add throws if the same toggler is registered twice.
            togglers = new Dictionary<Volume_VolumedScenesToggler, bool>();
        }

        togglers.Add(toggler, false);
    }

    public void SetTogglerValue(Volume_VolumedScenesToggler toggler, bool isEnabled)
    {
        togglers[toggler] = isEnabled;

        // New togglers start false while the volume starts enabled, so it only turns off once some
        // toggler value is set and none is true.
        if(isVolumeEnabled && togglers.ContainsValue(true) == false)
        {
            isVolumeEnabled = false;
            ForceUpdate();
        }
        else if(isVolumeEnabled == false && togglers.ContainsValue(true))
        {
            isVolumeEnabled = true;
            gameObject.SetActive(true);
            ForceUpdate();
        }
    }

    private void Awake()
    {
		allVolumedScenes.Add(this);
    }

	private void OnDestroy()
	{
        allVolumedScenes.Remove(this);
	}

	protected override void Update()
    {
        // This first fires once Time.time passes 10 and then every 2 seconds. At 10.5 it sets
        // lastInfluenceAmount 0.1 below currentInfluence and schedules the next run for 12.5.
        if (isVolumeEnabled && Time.time > whileEnabledLastInfluenceUpdateForce)
        {
            lastInfluenceAmount = currentInfluence - 0.1f;
            whileEnabledLastInfluenceUpdateForce = Time.time + 2f;
        }

        if (isVolumeEnabled || forceUpdate)
        {
            base.Update();
        }

        // Deactivating stops this Update too, which is why reactivation lives in the forceUpdate
        // setter and SetTogglerValue.
        if (forceUpdate == false && isVolumeEnabled == false)
        {
            gameObject.SetActive(false);
        }
    }

    public static Effect_Volumed_Scene[] GetSceneVolumesAtPoint(Vector2 point)
    {
        List<Effect_Volumed_Scene> points = new List<Effect_Volumed_Scene>();

        // Deactivated volumes stay in the list until destroyed, so they are tested as well.
        foreach (var volumedScene in allVolumedScenes)
        {
            if (points.Contains(volumedScene) == false && volumedScene.GetInfluenceOverPoint(point) > 0)
                points.Add(volumedScene);
        }

        return points.ToArray();
    }
}
