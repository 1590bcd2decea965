/*
 * Kills the owner as soon as it takes any fall damage, whatever the amount.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Kill On Fall")]
public class Character_CustomModule_KillOnFall : Character_CustomModule 
{
    protected override void Start()
    {
        owner.getDelegates.delegate_fallDamageTaken += OnFallDamageTaken;
    }
    void OnFallDamageTaken(float damage)
    {
        owner.Kill();
    }

    public override void Update()
    {
        
    }
}
