using UnityEngine;
using UnityEngine.Events;

//Enable N gameobjects, sequentially, upon IncrementIndex()
//This will check the synced flag: IncrementalEnabler_Value
//Which is used to track how many gameobjects were enabled
public class Gameplay_IncrementalEnabler : MonoBehaviour
{
    [SerializeField] private GameObject[] gameObjects;
    [SerializeField] private UnityEvent eventAtFirstIncrement;
    [SerializeField] private UnityEvent eventAtLastIncrement;

    private Syncer syncer;
    private const string flagName = "IncrementalEnabler_Value";
    
    public void IncrementIndex()
    {
        if(syncer == null)
        {
            syncer = GetComponent<Syncer>();
        }

        if(syncer.GetFlagValue(flagName) == 0)
        {
            eventAtFirstIncrement.Invoke();
        }

        gameObjects[syncer.GetFlagValue(flagName)].SetActive(true); //"syncer.GetFlagValue(flagName)" = how many gameObjects was already enabled
        syncer.SetFlagValue(flagName, syncer.GetFlagValue(flagName) + 1); //Increment this flag to keep track of the next gameObject to be enabled

        if(syncer.GetFlagValue(flagName) == gameObjects.Length)
        {
            eventAtLastIncrement.Invoke();
        }
    }
}
