/*
 * Slows an AI character as it nears its current target by keeping a named entry in the movement
 * handler's speedMultipliers table. Start caches the movement handler and AI knowledge, so it must
 * run before Update uses them; each Update adds, updates or removes the entry depending on whether
 * a target exists.
 */
using UnityEngine;
using System.Reflection;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Slow Near Ai Target")]
public class Character_CustomModule_SlowNearAiTarget : Character_CustomModule
{
    [SerializeField] private float slowStartDistance = 4;
    [SerializeField] private float minimumSlowDistance = 1;

    private string speedMultiplierName = "Slow Near Target";


    private AIController.AiKnowledge aiKnowledge;
    private CharacterMovementHandler movementHandler;




    protected override void Start()
    {
        movementHandler = _owner.getMovementHandler;
        aiKnowledge = _owner.getAiController.getAiKnowledge;
    }

    public override void Update()
    {
        if (_owner == null)
            return;

        UpdateSpeed();
    }

    void UpdateSpeed()
    {
        if(aiKnowledge.currentTarget == null)
        {
            if (movementHandler.speedMultipliers.ContainsKey(speedMultiplierName))
            {
                movementHandler.speedMultipliers.Remove(speedMultiplierName);
            }
            return;
        }
        else
        {
            if (!movementHandler.speedMultipliers.ContainsKey(speedMultiplierName))
            {
                movementHandler.speedMultipliers.Add(speedMultiplierName, 1);
            }

            if (aiKnowledge.distanceToTarget < slowStartDistance)
            {
                // With slowStartDistance 4 and minimumSlowDistance 1, a distance of 2 gives 2/4 =
                // 0.5, and 0.3 is clamped to 1/4 = 0.25, so the multiplier never drops below
                // minimumSlowDistance / slowStartDistance.
                float speedModifier = Mathf.Max(aiKnowledge.distanceToTarget, minimumSlowDistance) / slowStartDistance;
                movementHandler.speedMultipliers[speedMultiplierName] = speedModifier;
            }
            else
            {
                movementHandler.speedMultipliers[speedMultiplierName] = 1;
            }
        }
    }
}
