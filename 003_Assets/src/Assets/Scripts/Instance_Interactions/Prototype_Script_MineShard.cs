/*
 * A dropped shard that waits at least one second and then, once within 1.5 units of the player's
 * head socket, turns kinematic and flies to that socket, spinning and shrinking on the way. When
 * it arrives within 0.1 units, Collect adds itemGiven to the inventory and plays the collect
 * particles. It also hides the mesh and stops Update, and destroys the object three seconds later.
 */
using UnityEngine;

/// <summary>
/// Prototype_Script_Mine_Shard
/// 
/// Script used to govern the shards that fall off of a Prototype_Script_Mine enemy.
/// </summary>
public class Prototype_Script_MineShard : MonoBehaviour
{
    public Data_Item itemGiven;

    private float baseSize = 1f;
    private Vector3 absorbStartPoint = Vector3.zero;

    [SpaceAttribute]
    [SerializeField] ParticleSystem psOnCollect;
    [SerializeField] ParticleSystem psOnAbsorb;

    private bool isAbsorbed;
    private Rigidbody rb;

    private float accelerationValue;

    private Transform target;
    private float absorbDelay;
    private float sizeDivider;
    private float startTime;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        baseSize = transform.localScale.x;
        target = Character_CustomModule_PlayerController.playerCharacter.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).getSocketTransform;
        startTime = Time.time;
    }

    private void Update()
    {
        if (isAbsorbed == true)
        {
            if (absorbDelay > 0f)
            {
                absorbDelay -= Time.deltaTime;

                if (absorbDelay <= 0f)
                {
                    psOnAbsorb.Play();
                }

                return;
            }

            Vector3 targetPosition = target.position;

            accelerationValue = 1f;

            // Moves at a fixed 8 units per second, because accelerationValue is reset to 1 every
            // frame.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, (8f * accelerationValue) * Time.deltaTime);
            transform.localEulerAngles += Vector3.right * accelerationValue * 25f * Random.value;

            // Zero marks the start distance as not yet measured. It is taken once, on the first
            // frame of flight, from the point recorded when pickup began.
            if (sizeDivider == 0)
            {
                sizeDivider = Vector3.Distance(targetPosition, absorbStartPoint);
            }

            // Scale follows remaining distance over start distance, floored at half. For example,
            // starting 1.5 away, at 0.6 away the ratio is 0.4, so the shard stays at 0.5 of
            // baseSize.
            transform.localScale = Vector3.one * baseSize * Mathf.Max(Vector3.Distance(targetPosition, transform.position) / sizeDivider, 0.5f);

            if(Vector3.Distance(transform.position, targetPosition) < 0.1f)
            {
                Collect();
            }
        }
        else
        {
            if (Time.time - startTime > 1 && Vector3.Distance(transform.position, target.position) < 1.5f)
            {
                isAbsorbed = true;

                if (rb != null)
                {
                    rb.isKinematic = true;
                }

                absorbStartPoint = transform.position;
            }
        }
    }

    private void Collect()
    {
        PlayerData_Inventory.instance.GiveItem(itemGiven);
        psOnCollect.Play();
        psOnAbsorb.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        GetComponent<MeshRenderer>().enabled = false;
        enabled = false;
        Destroy(gameObject, 3);
    }
}
