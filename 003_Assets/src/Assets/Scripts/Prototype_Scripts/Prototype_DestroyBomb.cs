using UnityEngine;

/// <summary>
/// Prototype_DestroyBomb
/// 
/// Script used to destroy buried and held bombs.
/// Attach this to an object with a trigger box collider to destroy any valid bomb within it, and destroy the object the script is attached to.
/// </summary>
public class Prototype_DestroyBomb : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent onEnterEvent;

    //Only explodes the head of the bomber if it's currently held. If it's released, if will remain intact and the AI will need to explode on its own.
    private void OnTriggerEnter(Collider other)
    {
        bool triggered = false;

        //Reference to buried bomber
        Gameplay_Prop_BuriedBomber bomber = other.GetComponent<Gameplay_Prop_BuriedBomber>();
        if (bomber != null)
        {
            bomber.Explode();
            triggered = true;
        }
        else
        {
            //Reference to bomber head
            CharacterScript_BomberHead bomberHead = other.GetComponent<CharacterScript_BomberHead>();
            if (bomberHead != null)
            {
                bomberHead.Explode();
                triggered = true;
            }
        }

        if (triggered)
        {
            onEnterEvent.Invoke();
            gameObject.SetActive(false);
        }
    }
}
