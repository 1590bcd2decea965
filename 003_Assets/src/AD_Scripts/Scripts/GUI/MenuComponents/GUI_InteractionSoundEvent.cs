/*
 * Copies sound-bearing event entries onto a UI element's own EventTrigger at Start, using the
 * prefab's trigger for the serialized sound type. The copy uses reflection over public instance
 * fields and writable public properties, skipping name and keeping this object's tag. Hovering the
 * pointer also selects this element in the current EventSystem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Reflection;

//  Namespace  :   -
//  Class      :   GUI_Menu_InteractionSoundEvent
//  Docs       :   n/a
//  Purpose    :   Attach to UI elements in such a way as to latch an EventTrigger copy from GlobalParameters, with sound settings.
[RequireComponent(typeof(EventTrigger))]
public class GUI_InteractionSoundEvent : MonoBehaviour, IPointerEnterHandler
{
    public enum SoundType { ButtonNormal, ButtonSpecial }

    [SerializeField] private SoundType soundEventsType = SoundType.ButtonNormal;

    void Start()
    {
        EventTrigger soundEventTrigger = GlobalParameters.instance.getSoundParameters.GetInteractionSoundEventsPrefab(soundEventsType).GetComponent<EventTrigger>();
        // RequireComponent guarantees this object has an EventTrigger to receive the copy.
        CopyComponent(soundEventTrigger, GetComponent<EventTrigger>());
    }

    T CopyComponent<T>(T original, T destination) where T : Component
    {
        // The property loop overwrites the tag with the prefab's tag, so it is restored
        // afterwards.
        string tag = destination.tag;
        System.Type type = original.GetType();
        var fields = type.GetFields();
        foreach (var field in fields)
        {
            if (field.IsStatic) continue;
            field.SetValue(destination, field.GetValue(original));
        }
        var properties = type.GetProperties();
        foreach (var property in properties)
        {
            if (!property.CanWrite || !property.CanWrite || property.Name == "name") continue;
            property.SetValue(destination, property.GetValue(original, null), null);
        }
        destination.tag = tag;
        return destination;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
