using Sirenix.OdinInspector;
using UnityEngine;

public abstract class Character_CustomModule : SerializedScriptableObject 
{
    protected CharacterHandler _owner;
    protected Transform _transform;

    public CharacterHandler owner => _owner;
    public Transform transform => _transform;
    public void Init(CharacterHandler owner)
    {
        _owner = owner;
        _transform = _owner.transform;

        Start();
    }
    /// <summary>
    /// Called after all the module's relevant fields have been initialized and can safely be used.
    /// </summary>
    protected virtual void Start()
    {

    }
    public abstract void Update();
    public virtual void OnDestroy()
    {

    }
    public virtual void PersistentUpdate()
    {
        
    }

    protected void print(System.Object value)
    {
        UnityEngine.Debug.Log(value);
    }
}
