/*
 * Weapon item behaviour: once the weapon graphic handler reports its character, Activate calls
 * Activate on the echo trigger singleton and plays an effect. Trigger makes the owner perform a
 * configured action with protection and hyper armor, and starts combat slow motion.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Item_AscendedGreatsword : MonoBehaviour
{
    [SerializeField] private Data_Character_Action onTriggerAction;
    [SerializeField] private float onTriggerProtection = 0.5f;
    [SerializeField] private float onTriggerHyperArmor = 2f;
    [SerializeField] private ParticleSystem ps_onActivate;
    [SerializeField] private ParticleSystem ps_onTrigger;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;
    /// <summary>
    /// Static, so the 0.3 s cooldown in Trigger is shared by every greatsword instance, not kept
    /// per weapon.
    /// </summary>
    private static float lastTriggerTime;
    
    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();

        StartCoroutine(Init());
    }
    private IEnumerator Init()
    {
        // owner stays null until the graphic handler has a character, so Trigger relies on this
        // loop having finished.
        while(graphicHandler.getCharacterHandler == null)
            yield return null;

        owner = graphicHandler.getCharacterHandler;
    }

    public void Activate()
    {
        Gameplay_Item_WeaponEchoTrigger.instance.Activate();

        if (ps_onActivate != null)
            ps_onActivate.Play();
    }
    public void Trigger()
    {
        // Calls within 0.3 s of the last accepted one are dropped; e.g. last at 5.0, a call at 5.2
        // returns and one at 5.31 runs.
        if (Time.time < lastTriggerTime + 0.3f)
            return;
        lastTriggerTime = Time.time;

        owner.ExecuteAction(onTriggerAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
        owner.SetProtection(onTriggerProtection, false, true, false);
        owner.SetHyperarmor(onTriggerHyperArmor);

        Gameplay_Cinematic_Kill.instance.CombatSlowMotion(Gameplay_Cinematic_Kill.SlowMotionType.DashEchoTrigger);

        if (ps_onTrigger != null)
            ps_onTrigger.Play();
    }
}
