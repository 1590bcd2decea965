/*
 * Kills the owning character shortly after the player releases a parry while this character stands
 * within a set distance of the player. Start subscribes to the release delegate of the player's
 * parry module and caches the player's transform, and OnDestroy unsubscribes. The release handler
 * only schedules a kill time, and Update carries out the kill once that time has passed.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Destroy Near Player Parry")]
public class Character_CustomModule_DestroyNearPlayerParry : Character_CustomModule
{
    [SerializeField] float distanceToPlayer = 4f;
    private Transform playerTransform;

    private float killAtTime;

    private Character_CustomModule_Player_Parry playerParryHandler;

    protected override void Start()
    {
        playerParryHandler = Character_CustomModule_PlayerController.playerCharacter.getCustomModule<Character_CustomModule_Player_Parry>();

        if(playerParryHandler != null)
            playerParryHandler.delegate_onParryRelease += OnPlayerParryRelease;
        else
            Debug.LogError("DestroyNearPlayerParry Module: Failed to fetch the Player_Parry custom module of the player.");

        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
    }

    public override void OnDestroy()
    {
        if(playerParryHandler != null)
            playerParryHandler.delegate_onParryRelease -= OnPlayerParryRelease;
    }

    public override void Update()
    {
        // A value of zero means no kill is scheduled, so Update does nothing until a parry release
        // sets it.
        if(killAtTime != 0)
        if(Time.time > killAtTime)
        {
            _owner.Kill();
        }
    }

    void OnPlayerParryRelease(CharacterHandler hitterCharacter)
    {
        if(Vector3.Distance(_transform.position, playerTransform.position) < distanceToPlayer)
        {
        // The random 0 to 0.3 second delay means several characters caught by one release die at
        // slightly different times.
        killAtTime = Time.time + UnityEngine.Random.Range(0f, 0.3f);
        }
    }
}
