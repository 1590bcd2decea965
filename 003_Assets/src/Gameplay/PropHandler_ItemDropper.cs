/*
 * Extends a prop so it releases pickups as it loses health. Start expands the configured drops
 * into a flat list and subscribes to the damage broadcast. Each time damage is taken, the prop
 * drops a share of dropItemsOverLife proportional to the health lost since the last drop. Every
 * drop spawns the combat parameters' shard prefab and launches it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropHandler_ItemDropper : PropHandler
{
    [System.Serializable]
    private struct ItemDrop
    {
        public int dropTimes;
        public Data_Item dropItem;
    }

    [Space(20)]
    [SerializeField]
    [Tooltip("How many items will be dropped throughout the lifetime of that prop?\nThe remaining of the items will be dropped uppon death.")]
    private int dropItemsOverLife = 0;
    [Space]
    [SerializeField]
    private ItemDrop[] droppedItems;
    [Space(20)]
    [SerializeField]
    private Vector3 dropPosition = (Vector3)new Vector2(0, .5f);


    private List<Data_Item> dropList = new List<Data_Item>();
    private float lastDropHp;
    private int itemsDroppedCount;
    /// <summary>
    /// Sums dropTimes over every entry and lowers dropItemsOverLife to that sum. Example: entries
    /// of 2 and 3 cap a setting of 8 at 5.
    /// </summary>
    private int DropItemsOverLifeGetMaxValue()
    {
        int itemDropSum = 0;
        foreach (ItemDrop itemDrop in droppedItems)
            itemDropSum += itemDrop.dropTimes;


        if (dropItemsOverLife > itemDropSum)
            dropItemsOverLife = itemDropSum;


        return itemDropSum;
    }


    protected override void Start()
    {
        base.Start();

        // Sets the health baseline that the first drop share is measured against.
        lastDropHp = hitPoints;

        foreach (ItemDrop itemDrop in droppedItems)
            for (int i = 0; i < itemDrop.dropTimes; i++)
                dropList.Add(itemDrop.dropItem);


        // TakeHit invokes onTakeDamage after subtracting health, so the listener sees the new
        // hitPoints.
        onTakeDamage.AddListener(OnTakeDamage);
    }


    private void OnTakeDamage()
    {
        if (lastDropHp != hitPoints && itemsDroppedCount < dropItemsOverLife)
        {
            // Example: with baseline 50, health 30 and five drops over life, floor(0.4*5) gives 2.
            // The baseline moves only when at least one item drops.
            int times = Mathf.FloorToInt((1 - hitPoints / lastDropHp) * dropItemsOverLife);

            if (times > 0) lastDropHp = hitPoints;


            // Clamps the count so the drops made during the prop's life never exceed
            // dropItemsOverLife.
            if (itemsDroppedCount + times > dropItemsOverLife)
                times = dropItemsOverLife - itemsDroppedCount;

            DropItem(times);
        }
    }

    private void OnDestroyed()
    {
        // Drops whatever part of the full list hasn't dropped yet.
        if (itemsDroppedCount < dropList.Count)
            DropItem(dropList.Count - itemsDroppedCount);
    }

    private void DropItem(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            itemsDroppedCount += 1;


            // Each pickup spawns at the drop offset with up to 0.25 units of sideways jitter,
            // under the prop's parent.
            GameObject crystalObj = Instantiate(GlobalParameters.instance.getCombatParameters.getHealingShardsPrefab,
                transform.position + dropPosition + Vector3.right * Random.Range(-.25f, .25f), Quaternion.identity);
            crystalObj.transform.parent = transform.parent;

            // Each component is scaled by 14, so the upward part ranges from 4.2 to 9.8.
            Vector3 force = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.3f, 0.7f), Random.Range(-0.5f, 0.5f)) * 14;
            crystalObj.GetComponent<Gameplay_CurrencyDrop>().Launch(force);
        }
    }
}
