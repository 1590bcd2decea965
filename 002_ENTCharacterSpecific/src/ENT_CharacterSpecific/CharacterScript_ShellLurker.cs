using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// ShellLurker is a ShellMinion with improvements. That was hilarious and
/// sad to write.
/// This script simply changes HitablePoint's behaviour depending on if character is 
/// in static or not
/// </summary>
public class CharacterScript_ShellLurker : MonoBehaviour
{
    [SerializeField] Gameplay_HitablePoint hitablePoint;
    [SerializeField] List<string> hitableNotes_outStance = new List<string>();
    [SerializeField] List<string> hitableNotes_inStance = new List<string>();
    [SerializeField] Data_AIBehaviour_State onParryState;

    CharacterGraphicHandler graphicHandler;
    CharacterDelegates characterDelegates;
    AIController aiController;

    // Start is called before the first frame update
    void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        characterDelegates = graphicHandler.getCharacterHandler.getDelegates;
        aiController = graphicHandler.getCharacterHandler.getAiController;

        characterDelegates.delegate_onParryBlock += OnParry;
        characterDelegates.delegate_onParryHitTaken += OnParry;
    }

    private void OnDestroy()
    {
        characterDelegates.delegate_onParryBlock -= OnParry;
        characterDelegates.delegate_onParryHitTaken -= OnParry;
    }

    // Called from animation
    public void StanceEnter()
    {
        hitablePoint.hitParamsNotes = hitableNotes_inStance;
    }

    // Called from animation
    public void StanceExit()
    {
        hitablePoint.hitParamsNotes = hitableNotes_outStance;
    }

    // Called from the parry delegates
    void OnParry()
    {
        aiController.TransitToState(onParryState);
        StanceExit();
    }
}
