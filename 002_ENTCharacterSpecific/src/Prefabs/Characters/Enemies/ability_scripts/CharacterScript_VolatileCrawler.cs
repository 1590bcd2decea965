/*
 * Links a crawling enemy to a buried bomb prop. Backstab, death and explosion delegates are
 * registered on Start and OnEnable and removed on OnDisable. A backstab activates the bomb with
 * hitBackExplosionDelay; death detaches it with deathExplotionDelay; both do nothing if the bomb
 * already activated. Update detonates the bomb when the player comes within onLeap_explodeDistance
 * while the contact window is open.
 */
using UnityEngine;

public class CharacterScript_VolatileCrawler : MonoBehaviour
{
    [SerializeField]
    private float hitBackExplosionDelay = 1.5f;

    [SerializeField]
    private float deathExplotionDelay = 0.65f;


    [Space]
    [SerializeField]
    private CharacterGraphicHandler graphicHandler;
    [SerializeField]
    private Gameplay_Prop_BuriedBomber bombHandler;


    [Space]
    [SerializeField]
    private float onLeap_explodeDistance = 0.2f;
    [SerializeField]
    private float onLeap_explodeTimer = 1f;
    [SerializeField]
    private bool explodeOnLeap;


    private CharacterHandler characterHandler;
    /// <summary>
    /// Keeps subscriptions and unsubscriptions balanced across repeated enable and disable.
    /// </summary>
    private bool didRegisterDelegates;

    // state
    
    
    private float enableExplodeOnContactTime;
    

    private void Start()
    {
        characterHandler = graphicHandler.getCharacterHandler;

        RegisterDelegates();
    }
    private void Update()
    {
        // The window is open while the current time is before enableExplodeOnContactTime; starting
        // at 0, it stays closed until EnableExplodeOnContact sets it.
        if (Time.time < enableExplodeOnContactTime 
                &&
            !bombHandler.didActivate
                &&
            Vector3.Distance(transform.position, Character_CustomModule_PlayerController.playerCharacter.transform.position) < onLeap_explodeDistance)
        {
            bombHandler.Activate();
            bombHandler.Explode();
        }
    }


    private void OnEnable()
    {
        RegisterDelegates();
    }
    private void OnDisable()
    {
        ClearDelegates();
    }
    private void RegisterDelegates()
    {
        // OnEnable first runs before Start, while characterHandler is still null, so registration
        // waits for Start.
        if (didRegisterDelegates || characterHandler == null)
            return;

        characterHandler.getDelegates.delegate_combat_backstabTaken += OnBackstabTaken;
        characterHandler.getDelegates.delegate_onDeath += OnDeath;
        bombHandler.delegate_onExplode += OnBombExplode;
        didRegisterDelegates = true;
    }
    private void ClearDelegates()
    {
        if (!didRegisterDelegates) return;

        characterHandler.getDelegates.delegate_combat_backstabTaken -= OnBackstabTaken;
        characterHandler.getDelegates.delegate_onDeath -= OnDeath;
        bombHandler.delegate_onExplode -= OnBombExplode;
        didRegisterDelegates = false;
    }


    private void OnBackstabTaken()
    {
        if (!bombHandler.didActivate)
        {
            bombHandler.postDetachLifetime = hitBackExplosionDelay;
            bombHandler.Activate();
        }
    }
    private void OnDeath(CharacterHandler character)
    {
        if (!bombHandler.didActivate)
        {
            bombHandler.postDetachLifetime = deathExplotionDelay;
            bombHandler.Detach();
        }
    }
    private void OnBombExplode() { }


    private void EnableExplodeOnContact()
    {
        // With onLeap_explodeTimer 1 at time 20, contact explosions are armed until 21.
        enableExplodeOnContactTime = Time.time + onLeap_explodeTimer;
    }
    public void ExplodeOnLeap()
    {
        // Does nothing unless explodeOnLeap is set in the inspector.
        if (!explodeOnLeap) return;
            
        Explode();
    }
    public void Explode()
    {
        bombHandler.ExplodeNow();
    }
}
