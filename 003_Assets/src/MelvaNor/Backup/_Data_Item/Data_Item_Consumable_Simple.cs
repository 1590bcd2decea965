/*
 * Menu-creatable consumable used through an animation. It names the special event the animation
 * fires, an optional graphic handler prefab, and the socket that holds that graphic.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Consumable/Simple")]
public class Data_Item_Consumable_Simple : Data_Item_Consumable {

    [Space]
    [SerializeField][Tooltip("Consumable useage animations commonly call an event which will fire the Execute function whithin this Special Event." +
        " If not assigned, make sure the animation of the action's event calls other suitable event.")]
    Data_AnimationEvent_Special defaultSpecialEvent;
    [SerializeField] [Tooltip("The graphic handler that will be used on that consumable usage. If nothing is defined, then there will be no graphic.")]
    ConsumableGraphicHandler consumableGraphicPrefab;
    [SerializeField]
    [Tooltip("The socket at which the graphic will be held.")]
    CharacterGraphicHandler.CommonSocketNames graphicSocket = CharacterGraphicHandler.CommonSocketNames.HandLeft;


    #region Getters & Setters
    public Data_AnimationEvent_Special getDefaultSpecialEvent { get { return defaultSpecialEvent; } }
    public ConsumableGraphicHandler getConsumableGraphicPrefab { get { return consumableGraphicPrefab; } }
    public CharacterGraphicHandler.CommonSocketNames getGraphicSocket { get { return graphicSocket; } }

    #endregion
}
