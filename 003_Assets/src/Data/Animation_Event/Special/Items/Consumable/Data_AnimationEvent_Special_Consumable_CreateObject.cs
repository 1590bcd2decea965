/*
 * Animation-event asset that spawns a prefab next to the caster, mirrored to its facing. It puts
 * the prefab under the caster's parent and can send it a message.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Create Object")]
public class Data_AnimationEvent_Special_Consumable_CreateObject : Data_AnimationEvent_Special
{
    #region Methods
    public override void Execute(CharacterHandler caster)
    {
        if (objectPrefab == null)
            return;
        // x of the offset is mirrored by facing; the default (1, 0, 0) with facing -1 spawns one
        // unit to the left.
        GameObject spawnedObj = Instantiate(objectPrefab, caster.transform.position + new Vector3(creationOffset.x * caster.getFacingDirection, creationOffset.y, creationOffset.z), Quaternion.identity);
        // Rotation is set in world Euler angles after spawning and is not mirrored by facing.
        spawnedObj.transform.eulerAngles = creationRotation;

        // Sharing the caster's parent keeps the object in the same hierarchy space as the caster.
        spawnedObj.transform.parent = caster.transform.parent;

        // An empty name sends nothing; a name with no receiver makes Unity log an error, because
        // the default option requires a receiver.
        if (sendMessage != "")
            spawnedObj.SendMessage(sendMessage);
    }
    #endregion

    #region Properties
    [SerializeField] GameObject objectPrefab;
    [SerializeField] Vector3 creationOffset = Vector3.right;
    [SerializeField] Vector3 creationRotation = Vector3.zero;
    [SerializeField] string sendMessage = "";
    #endregion
}
