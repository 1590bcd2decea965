/*
 * Counts the staggers the owner takes. Every time the count reaches zero, it grants hyper armor
 * for the set duration and restarts the count.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Data/Character/Custom Module/Hyper Armor On Stagger")]
public class Character_CustomModule_HyperArmorOnStagger : Character_CustomModule
{
    [SerializeField] int staggersCount = 2;
    [SerializeField] float hyperArmorDuration = 3f;
    int count;



    protected override void Start()
    {
        _owner.getDelegates.delegate_onStaggerTaken += OnStaggerTaken;
        count = staggersCount;
    }
    void OnStaggerTaken(Vector3 impactVector)
    {
        // With staggersCount 2, the first stagger leaves 1 and the second reaches 0 and triggers.
        // A value of zero or less triggers on every stagger.
        count--;
        if(count <= 0)
        {
            owner.SetHyperarmor(hyperArmorDuration);
            count = staggersCount;
        }
    }
    public override void Update()
    {
    }
}
