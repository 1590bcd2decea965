/*
 * Ties a character's life to a parent character or prop. Once the owner, and a character parent if
 * there is one, are initialised, Register can move the owner onto a named socket of the parent
 * with a given local pose. It also subscribes to the parent's death, which kills the owner, and to
 * the owner's own death. Unregister removes those subscriptions when either one dies or this
 * component is destroyed.
 */
using UnityEngine;
using System.Collections;

public class Gameplay_Character_ParentedCharacter: MonoBehaviour
{
    enum ParentType { Character, Prop }
    [SerializeField] ParentType parentType;

    public CharacterHandler getParentCharacter { get => parentCharacter; }
    [SerializeField] PropHandler parentProp;
    [SerializeField] CharacterHandler parentCharacter;
    [Tooltip( "The socket name as found inside of the target character graphic's Body Sockets array." )]
    [SerializeField] string socketName;
    [Tooltip( "The local position of the transform on it's socket." )]
    [SerializeField] Vector3 localPosition = Vector3.zero;
    /// <summary>
    /// A zero vector leaves the rotation as it is, because of the magnitude check in Register.
    /// </summary>
    [SerializeField] Vector3 localEulerAngles = Vector3.zero;
    [SerializeField] Vector3 localScale = Vector3.one;

    /// <summary>
    /// Lets OnEnable restart the wait, since deactivating the GameObject stops its coroutines.
    /// </summary>
    bool waitingForInit;
    CharacterHandler ownerCharacter;

    bool ShowSocketNameConditions()
    {
        return parentType == ParentType.Character && parentCharacter != null;
    }

    private void Start()
    {
        // A missing parent stops setup, and no death link is made.
        if ( ( parentType == ParentType.Character && parentCharacter == null ) || 
             ( parentType == ParentType.Prop && parentProp == null ) )
        {
            Debug.LogError ( "ParentedCharacter: Target parent of " + transform.name + " equals null." );
            return;
        }

        ownerCharacter = GetComponent<CharacterHandler>();

        // Character parents always wait through the coroutine. Prop parents register at once when
        // the owner is already initialised.
        if ( !ownerCharacter.didInit || parentType == ParentType.Character )
        {
            StartCoroutine ( WaitForInit () );
        }
        else
        {
            Register ();
        }
    }

    IEnumerator WaitForInit()
    {
        waitingForInit = true;

        while ( !ownerCharacter.didInit)
        {
            yield return null;
        }

        while ( parentType == ParentType.Character && !parentCharacter.didInit)
        {
            yield return null;
        }

        yield return null;

        Register ();
        waitingForInit = false;
    }

    void Register ()
    {
        if ( parentType == ParentType.Character )
        {
            parentCharacter.getDelegates.delegate_onDeath += ParentDied;

            if ( socketName != "" )
            {
                // The socket returned for the name is used directly, before its transform is
                // checked.
                Transform socketTransform = parentCharacter.GetGraphicSocket ( socketName ).getSocketTransform;

                if ( socketTransform != null )
                {
                    // After reparenting, the local values below are relative to the socket.
                    transform.parent = socketTransform;
                    transform.localPosition = localPosition;

                    if ( localEulerAngles.magnitude > 0f )
                    {
                        transform.localEulerAngles = localEulerAngles;
                    }

                    transform.localScale = localScale;
                }
            }
        }
        else if ( parentType == ParentType.Prop )
        {
            parentProp.delegate_onDeath += ParentDied;
        }

        ownerCharacter.getDelegates.delegate_onDeath += OwnerCharacterDied;
    }

    /// <summary>
    /// Matches the character death delegate's signature. Props use the overload with no arguments.
    /// </summary>
    void ParentDied(CharacterHandler character)
    {
        ParentDied ();
    }

    void ParentDied ()
    {
        ownerCharacter.Kill(true, false);
        // Unsubscribes so later deaths cannot run this again.
        Unregister ();
    }

    void OwnerCharacterDied(CharacterHandler character)
    {
        Unregister ();
    }

    private void OnDestroy()
    {
        Unregister ();
    }

    /// <summary>
    /// Called from several paths. Removing a handler that is not subscribed does nothing in C#, so
    /// repeat calls are harmless.
    /// </summary>
    void Unregister ()
    {
        if ( parentCharacter != null )
        {
            parentCharacter.getDelegates.delegate_onDeath -= ParentDied;
        }

        else if ( parentProp != null )
        {
            parentProp.delegate_onDeath -= ParentDied;
        }

        if ( ownerCharacter != null )
        {
            ownerCharacter.getDelegates.delegate_onDeath -= OwnerCharacterDied;
        }
    }

    /// <summary>
    /// On the first enable waitingForInit is still false, so this does not duplicate the wait
    /// started in Start.
    /// </summary>
    private void OnEnable()
    {
        if ( waitingForInit )
        {
            StartCoroutine ( WaitForInit () );
        }
    }
}
