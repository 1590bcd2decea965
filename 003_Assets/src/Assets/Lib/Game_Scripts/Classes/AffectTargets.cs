/*
 * Decides whether an effect may hit a target transform, using four serialized flags. Props pass by
 * tag alone. Characters pass by comparing their player flag with the source's, where the same side
 * counts as ally and the other side as enemy.
 */
using UnityEngine;


[System.Serializable]
public class AffectTargets
{
    [SerializeField] private bool self;
    [SerializeField] private bool allies;
    [SerializeField] private bool enemies = true;
    [SerializeField] private bool props = true;

    public AffectTargets()
    {
        self = false;
        enemies = true;
        allies = false;
        props = true;
    }

    public bool getSelf { get  { return self; } }
    public bool getEnemies { get  { return enemies; } }
    public bool getAllies { get  { return allies; } }
    public bool getProps { get  { return props; } }

    /// <summary>
    /// Refuses the checker's own root before any tag test, whatever the self flag holds.
    /// </summary>
    public bool CanAffectTransform(CharacterHandler checker, Transform targetRoot)
    {
        if (checker.transform == targetRoot)
            return false;

        return CanAffectTransform(checker.getIsPlayer, targetRoot);
    }


    public bool CanAffectTransform(bool isPlayer, Transform target)
    {
        if(target.CompareTag("Prop") && props)
            return true;

        // Hit points sit below a character, so the handler is found among the parents. The
        // Character tag expects the handler on the target itself.
        if (target.CompareTag("CharacterHitablePoint"))
        {
            CharacterHandler targetCharacter = target.GetComponentInParent<CharacterHandler>();
            if ((allies && isPlayer == targetCharacter.getIsPlayer) || (enemies && isPlayer != targetCharacter.getIsPlayer))
                return true;
        }

        if (target.CompareTag("Character"))
        {
            CharacterHandler targetCharacter = target.GetComponent<CharacterHandler>();
            if ((allies && isPlayer == targetCharacter.getIsPlayer) || (enemies && isPlayer != targetCharacter.getIsPlayer))
                return true;
        }

        return false;
    }

    


}
