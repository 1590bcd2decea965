/*
 * Runs the inventory and item systems end to end inside a stepped engine loop. It covers the item
 * model and its JSON round trip, the inventory, preview and trade screens, loot drops, world
 * pickups, mines, breath and healing effects, currency draining and character equipment. Each test
 * first calls World() or FreshInventory(), which reset the loop and clear the stored singleton
 * instances. Private serialized fields are read and written by name through SceneLoader.Get and
 * SceneLoader.Set, so renaming a field breaks these tests only when they run. Game time moves only
 * through EngineLoop.Step and EngineLoop.Run, so each assertion depends on the step counts passed
 * before it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Items = GlobalParameters.ItemParameters;
using Object = UnityEngine.Object;
using Xunit;
using Slot = PlayerData_Inventory.EquipmentSlot;

public class F_ItemsInventory
{
    /// <summary>
    /// Resets the loop, then nulls the stored _instance of the inventory and attributes singletons.
    /// The item-status delegate is static, so without clearing it here a listener added by an
    /// earlier test would still fire in the next one.
    /// </summary>
    static PlayerData_Inventory FreshInventory()
    {
        EngineLoop.Reset();
        SceneLoader.Set(PlayerData_Inventory.instance, "_instance", null);
        SceneLoader.Set(PlayerData_Attributes.instance, "_instance", null);
        PlayerData_Inventory.delegate_itemStatusChanged = null;
        return PlayerData_Inventory.instance;
    }

    static T Item<T>(string name, int price = 50) where T : Data_Item
    {
        var item = ScriptableObject.CreateInstance<T>();
        item.name = name;
        SceneLoader.Set(item, "itemID", name);
        SceneLoader.Set(item, "itemName", name);
        SceneLoader.Set(item, "priceValue", price);
        SceneLoader.Set(item, "icon", Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero));
        return item;
    }

    /// <summary>
    /// Clears the inventory before building the world. It then tags the player "Character" and
    /// gives the world parameters a material for the damage flash.
    /// </summary>
    static GameWorld World()
    {
        FreshInventory();
        var world = GameWorld.Build();
        world.player.tag = "Character";
        SceneLoader.Set(world.parameters, "damageFlashMaterial", new Material(Shader.Find("Flash")));
        return world;
    }

    /// <summary>
    /// Reads fields as name/value pairs, so its length must be even. For example, ("item", ore,
    /// "dropChance", 1f) sets item and then dropChance. It returns the object it changed, so
    /// callers can cast it inline. For a struct, the changes land on the boxed copy that is
    /// returned, not on the caller's original variable.
    /// </summary>
    static object Boxed(object value, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(value, (string)fields[i], fields[i + 1]);
        return value;
    }

    // A component as a scene holds it: each null serialized reference to an engine part gets a child object carrying it.
    static T Wired<T>(GameObject go = null) where T : MonoBehaviour
    {
        if (!go) (go = new GameObject(typeof(T).Name)).SetActive(false);
        return C_Combat.Wire(go.AddComponent<T>(), go);
    }

    static T UI<T>(GameObject parent, string name = "UI") where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void F1_InventoryModel()
    {
        var inv = FreshInventory();
        var ore = Item<Data_Item_Simple_Reagent>("Ore");
        var sword = Item<Data_Item_Equipable_Weapon_Melee>("Sword");
        var quantities = new List<int>();
        // The listener receives the running quantity, not the amount given. Gifts of 3 and then 2
        // report 3 and then 5, and both land in a single item meta.
        PlayerData_Inventory.delegate_itemStatusChanged = (item, n, delta) => quantities.Add(n);
        inv.GiveItem(ore, 3);
        inv.GiveItem(ore, 2);
        Assert.Single(inv.getItemMetas);
        Assert.Equal(new[] { 3, 5 }, quantities);

        int currency = 0;
        inv.delegate_currencyChanged += n => currency = n;
        inv.ModifyCurrency(50);
        Assert.Equal(50, currency);

        var equipped = new List<Slot>();
        inv.delegate_equipmentChanged += (slot, meta) => equipped.Add(slot);
        // GiveItem returns the item's meta, which EquipItem consumes. With no slot given, the
        // melee weapon is expected in MainWeapon, and the event fires once for that slot.
        inv.getEquippedItems.EquipItem(inv.GiveItem(sword));
        Assert.Equal(new[] { Slot.MainWeapon }, equipped);
        Assert.Equal(Data_Item.Category.Special, Item<Data_Item_Simple_Special>("Relic").getCategory);

        var table = ScriptableObject.CreateInstance<Hashtable_Items>();
        table.AddItemToTable("Ore", ore);
        table.AddItemToTable("Sword", sword);
        var json = JsonUtility.ToJson(inv);
        var loaded = FreshInventory();
        Resources.Register("Internal/Hashtables/Hashtable Items", table);
        JsonUtility.FromJsonOverwrite(json, loaded);
        loaded.PostLoadInit();
        Assert.Equal(5, loaded.GetItemMeta(ore).quantity);
        Assert.Equal(50, loaded.getCurrencyAmount);
        Assert.Same(sword, loaded.GetItemMetaFromSlot(Slot.MainWeapon).getItem);

        // Removing an equipped item also empties its slot. The second reload uses a table holding
        // only Ore and expects no sword meta, while the ore quantity of 5 survives.
        loaded.RemoveItem(sword);
        Assert.Null(loaded.GetItemMetaFromSlot(Slot.MainWeapon));
        json = JsonUtility.ToJson(loaded);
        var reloaded = FreshInventory();
        (table = ScriptableObject.CreateInstance<Hashtable_Items>()).AddItemToTable("Ore", ore);
        Resources.Register("Internal/Hashtables/Hashtable Items", table);
        JsonUtility.FromJsonOverwrite(json, reloaded);
        reloaded.PostLoadInit();
        Assert.Null(reloaded.GetItemMeta(sword));
        Assert.Equal(5, reloaded.GetItemMeta(ore).quantity);
    }

    [Fact]
    public void F13_SimpleInventoryUI()
    {
        World();
        var inv = PlayerData_Inventory.instance;
        inv.GiveItem(Item<Data_Item_Simple_Reagent>("Ore"), 2);
        var sword = inv.GiveItem(Item<Data_Item_Equipable_Weapon_Melee>("Sword"));
        var coat = inv.GiveItem(Item<Data_Item_Equipable_Armor_Chest>("Coat"));
        inv.getEquippedItems.EquipItem(coat);

        // Keeps the root inactive while the graphics references and slots are wired. It then
        // activates the root and the tracker together and steps once, so both start with their
        // fields already set.
        var root = new GameObject("Inventory");
        root.SetActive(false);
        var ui = root.AddComponent<UIInventory>();
        var graphics = SceneLoader.Get(ui, "graphics");
        var title = UI<TextMeshProUGUI>(root, "Title");
        SceneLoader.Set(graphics, "title", title);
        SceneLoader.Set(graphics, "categoryIcon", UI<Image>(root, "Category"));
        // Three bag slots, each with an icon child and an interactable. Filtering to Weapon leaves
        // slot 0 holding the sword, and the empty slot 1 becomes non-interactable.
        var slots = new UIItemSlot[3];
        for (int i = 0; i < 3; i++)
        {
            slots[i] = UI<UIItemSlot>(root, "Slot " + i);
            SceneLoader.Set(slots[i], "itemIcon", UI<Image>(slots[i].gameObject, "Icon"));
            slots[i].gameObject.AddComponent<UIItemInteractable>();
        }
        var track = new GameObject("Chest Slot");
        track.SetActive(false);
        SceneLoader.Set(track.AddComponent<UIItemSlot>(), "itemIcon", UI<Image>(track, "Icon"));
        SceneLoader.Set(track.AddComponent<UITrackEquipment>(), "mySlot", UITrackEquipment.Slot.Chest);
        root.SetActive(true);
        track.SetActive(true);
        EngineLoop.Step();

        ui.SetInventoryFilter(Data_Item.Category.Weapon);
        Assert.Same(sword, slots[0].item);
        Assert.Null(slots[1].item);
        Assert.Equal("Weapons", title.text);
        Assert.True(slots[0].GetComponent<Selectable>().interactable);
        Assert.False(slots[1].GetComponent<Selectable>().interactable);
        Assert.Same(coat, track.GetComponent<UIItemSlot>().item);
        Assert.Same(coat.getItem.getIcon, track.GetComponentInChildren<Image>().sprite);
        // UIEquipingHandler.index is static, so this value persists after the test. With index 1,
        // the first Interact puts the sword in SecondWeapon and the second takes it out.
        UIEquipingHandler.index = 1;
        slots[0].GetComponent<UIItemInteractable>().Interact();
        Assert.Same(sword, inv.GetItemMetaFromSlot(Slot.SecondWeapon));
        slots[0].GetComponent<UIItemInteractable>().Interact(); // again: it is unequipped
        Assert.Null(inv.GetItemMetaFromSlot(Slot.SecondWeapon));

        // ToggleMenu is static. The test expects each call to flip the menu graphics on or off and
        // to flip the player controller's input the other way.
        var menu = Wired<UIMenu>();
        menu.gameObject.SetActive(true);
        EngineLoop.Step();
        var menuGraphics = (RectTransform)SceneLoader.Get(menu, "menuGraphics");
        UIMenu.ToggleMenu();
        Assert.True(menuGraphics.gameObject.activeSelf);
        Assert.False(Character_CustomModule_PlayerController.instance.inputActive);
        UIMenu.ToggleMenu();
        Assert.False(menuGraphics.gameObject.activeSelf);
        Assert.True(Character_CustomModule_PlayerController.instance.inputActive);
    }

    [Fact]
    public void F11_ItemPreviewPanel()
    {
        World();
        // Registers the category term so that the itemType label resolves to "Weapon".
        I2.Loc.LocalizationManager.AddTerm("English", "Item/Categories/Weapon", "Weapon");
        var strength = ScriptableObject.CreateInstance<Data_Attribute>();
        // The expected scaling text is built from these values: the requirement 3, this sprite
        // index 3 inside the sprite tag, and the letter A for ScalingFactor.A. The player's rank
        // is set to 5, and the threshold table gets one entry at 99.
        SceneLoader.Set(strength, "spriteIndex", 3);
        ((SortedDictionary<int, float>)SceneLoader.Get(strength, "modifiersThresholdValues")).Add(99, 2f);
        PlayerData_Attributes.instance.SetAttributeRank(strength, 5);
        var sword = Item<Data_Item_Equipable_Weapon_Melee>("Sword");
        sword.attributeScaling = new[] { (Data_Item_Equipable_Weapon.AttributeScaling)Boxed(new Data_Item_Equipable_Weapon.AttributeScaling(),
            "attribute", strength, "scalingFactor", Items.ScalingFactor.A, "requirement", 3) };
        SceneLoader.Set(sword, "weaponSpeed", Data_Item_Equipable_Weapon.WeaponSpeed.Fast);

        var panel = Wired<GUI_Menu_ItemPreviewPanel>();
        panel.gameObject.SetActive(true);
        // The second argument is shown after the name, so level 2 gives "Sword +2".
        panel.SetItem(sword, 2);
        var text = new System.Func<string, string>(field => ((TextMeshProUGUI)SceneLoader.Get(panel, field)).text);
        Assert.Equal("Sword +2", text("itemName"));
        Assert.Equal("Weapon", text("itemType"));
        // For a weapon, the test expects the weapon data block to be visible, with damage, speed
        // and scaling text filled in.
        Assert.True(((GameObject)SceneLoader.Get(panel, "weaponDataCarrier")).activeSelf);
        Assert.Equal("66", text("weaponText_damage"));
        Assert.Equal("Fast", text("weaponText_speed"));
        Assert.Equal("<color=#B0FF6D>3</color><sprite=3><color=#FFFFFF><b>A</b></color><size=12>(+54)</size>", text("weaponText_scalings"));
        Assert.Same(sword.getIcon, ((Image)SceneLoader.Get(panel, "itemIcon")).sprite);
    }

    [Fact]
    public void F3_LootDropTable()
    {
        World();
        // The prefab is the template the drop handler spawns. It carries a collider, a syncer and
        // a wired pickable handler, whose fields the assertions read from each spawned copy.
        var prefab = EngineLoop.CreatePrefab("Pickable");
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<Syncer>();
        Wired<PickableItemHandler>(prefab);
        var drops = Wired<DropHandler>();
        SceneLoader.Set(drops, "pickablePrefab", prefab);
        drops.gameObject.SetActive(true);
        // Creates an "Item Drops Carrier" child under the effect handler's object before any drop
        // is made.
        UI<Transform>(EffectHandler.instance.gameObject, "Item Drops Carrier");
        var ore = Item<Data_Item_Simple_Reagent>("Ore");
        var relic = Item<Data_Item_Simple_Special>("Relic");
        SceneLoader.Set(relic, "isSpecial", true);
        var table = ScriptableObject.CreateInstance<DropTable>();
        var drop = new DropTable.Drop();
        // With chance 1 and min equal to max at 2, the drop always happens and always yields 2.
        // The amount assertions therefore do not depend on chance.
        Boxed(drop, "item", ore, "dropChance", 1f, "minAmount", 2, "maxAmount", 2);
        SceneLoader.Set(table, "drops", new List<DropTable.Drop> { drop });
        var room = new GameObject("Room").transform;

        // After 30 steps, exactly one pickable is expected under room, at the given point,
        // carrying the ore and amount 2.
        DropHandler.CreateDrop(table, new Vector3(3, 1.2f, 0), room);
        EngineLoop.Run(30);
        var pickable = room.GetComponentInChildren<PickableItemHandler>();
        Assert.Same(ore, SceneLoader.Get(pickable, "targetItem"));
        Assert.Equal(2, SceneLoader.Get(pickable, "amount"));
        Assert.Equal(new Vector3(3, 1.2f, 0), pickable.transform.position);

        Boxed(drop, "item", relic);
        DropHandler.CreateDrop(table, Vector3.zero, room);
        Assert.Equal(2, PlayerData_Inventory.instance.GetItemMeta(relic).quantity);
        Boxed(drop, "item", ore, "dropChance", 0f);
        DropHandler.CreateDrop(table, Vector3.zero, room);
        Assert.Single(room.GetComponentsInChildren<PickableItemHandler>());
        Boxed(drop, "dropChance", 1f, "isEnabled", false);
        DropHandler.CreateDrop(table, Vector3.zero, room);
        Assert.Single(room.GetComponentsInChildren<PickableItemHandler>());
    }

    /// <summary>
    /// Holds the button down for exactly one step, then releases it without stepping. The next Step
    /// or Run sees the button up.
    /// </summary>
    static void Press(string button)
    {
        HostInput.SetButton(button, true);
        EngineLoop.Step();
        HostInput.SetButton(button, false);
    }

    /// <summary>
    /// Places an inactive object x units to the right of the player, with a box collider and a
    /// syncer, then wires T onto it. Callers set fields before activating it.
    /// </summary>
    static T Placed<T>(GameWorld world, string name, float x = 0) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = world.player.transform.position + Vector3.right * x;
        go.AddComponent<BoxCollider>();
        go.AddComponent<Syncer>();
        return Wired<T>(go);
    }

    [Fact]
    public void F4_WorldItemPickup()
    {
        var world = World();
        var ore = Item<Data_Item_Simple_Reagent>("Ore");
        var pickable = Placed<PickableItemHandler>(world, "Ore Pickup");
        var go = pickable.gameObject;
        var syncer = go.GetComponent<Syncer>();
        SceneLoader.Set(pickable, "targetItem", ore);
        SceneLoader.Set(pickable, "amount", 3);
        int events = 0;
        ((UnityEngine.Events.UnityEvent)SceneLoader.Get(pickable, "simpleEvent")).AddListener(() => events++);
        go.SetActive(true);
        // The pickable sits on the player's position. After 30 steps it is expected to be the
        // interaction handler's current interactable, so the Interact press applies to it.
        EngineLoop.Run(30);
        Assert.Same(pickable, InteractionHandler.instance.getCurrentInteractable);

        Press("Interact");
        // After the press and 150 steps, the inventory holds 3 ore. The object is deactivated and
        // its syncer's Disabled flag is 1.
        EngineLoop.Run(150);
        Assert.Equal(3, PlayerData_Inventory.instance.GetItemMeta(ore).quantity);
        Assert.Equal(1, events);
        Assert.False(go.activeSelf);
        Assert.Equal(1, syncer.GetFlagValue("Disabled"));

        // A pulled item is picked up at once, and leaves nothing listening to the player.
        var pulled = Placed<PickableItemHandler>(world, "Ore Pickup", 2);
        SceneLoader.Set(pulled, "targetItem", ore);
        pulled.gameObject.SetActive(true);
        EngineLoop.Run(30);
        // Absorbs toward a point one unit above the player. Its amount is never set, and the
        // quantity rises from 3 to 4, so the unset amount gives one item.
        pulled.OnAbsorb(world.player, world.player.transform.position + Vector3.up);
        EngineLoop.Run(60);
        Assert.Equal(4, PlayerData_Inventory.instance.GetItemMeta(ore).quantity);
        // The ?. and ?? handle a null delegate, so the check also passes when nothing listens to
        // stagger at all.
        Assert.DoesNotContain(pulled, world.player.getDelegates.delegate_onStaggerTaken?.GetInvocationList().Select(d => d.Target) ?? new object[0]);
    }

    [Fact]
    public void F5_OreMine()
    {
        var world = World();
        var ore = Item<Data_Item_Simple_Reagent>("Ore");
        // The mine sits half a unit to the right. Its break and absorb sound profiles are blank
        // instances.
        var mine = Placed<InteractableMine>(world, "Mine", 0.5f);
        SceneLoader.Set(mine, "itemGiven", ore);
        SceneLoader.Set(mine, "givenAmount", 2);
        SceneLoader.Set(mine, "sep_break", ScriptableObject.CreateInstance<Profile_SoundEffect>());
        SceneLoader.Set(mine, "sep_absorb", ScriptableObject.CreateInstance<Profile_SoundEffect>());
        mine.gameObject.SetActive(true);
        EngineLoop.Run(10);
        // The press includes one step. After 90 more, the player is hard-stunned and has no ore
        // yet. After 110 more, the 2 ore have arrived and the mine is disabled with its graphic
        // hidden. After 150 more, the stun has ended. Changing the mine's timings moves these
        // windows.
        Press("Interact");
        EngineLoop.Run(90);
        Assert.True(world.player.getIsHardStun);
        Assert.Null(PlayerData_Inventory.instance.GetItemMeta(ore));

        EngineLoop.Run(110);
        Assert.Equal(2, PlayerData_Inventory.instance.GetItemMeta(ore).quantity);
        Assert.Equal(1, mine.GetComponent<Syncer>().GetFlagValue("Disabled"));
        Assert.False(((Transform)SceneLoader.Get(mine, "mineGraphic")).gameObject.activeSelf);
        EngineLoop.Run(150);
        Assert.False(world.player.getIsHardStun);

        // The booster sits half a unit to the left, with linkedToTransform cleared. After the
        // press and 200 steps, maximum breath is expected to be 0.75 higher and the
        // consumed-hearts counter one higher.
        var booster = Placed<InteractableBreathBooster>(world, "Breath Booster", -0.5f);
        SceneLoader.Set(booster, "linkedToTransform", null);
        booster.gameObject.SetActive(true);
        float maxBreath = PlayerData_Attributes.instance.getMaximumBreath;
        int hearts = SyncHandler.getGeneralData.count_breathHeartsConsumed;
        EngineLoop.Run(10);
        Press("Interact");
        EngineLoop.Run(200);
        Assert.Equal(maxBreath + 0.75f, PlayerData_Attributes.instance.getMaximumBreath);
        Assert.Equal(hearts + 1, SyncHandler.getGeneralData.count_breathHeartsConsumed);
        Assert.Equal(1, booster.GetComponent<Syncer>().GetFlagValue("Disabled"));
    }

    [Fact]
    public void F6_HealingSphere()
    {
        var world = World();
        var attributes = Character_CustomModule_PlayerAttributesHandler.instance;
        // Raises maximum breath by 9 before reading breath. The sphere is then expected to add
        // exactly 3.
        PlayerData_Attributes.instance.IncreaseMaximumBreath(9);
        float breath = attributes.breath;
        var data = world.player.getCharacterData;
        // Hit points start at 10 and the sphere heals 50, so 60 is expected after 120 steps.
        data.currentHitPoints = 10;
        var go = new GameObject("Healing Sphere");
        go.SetActive(false);
        go.transform.position = world.player.transform.position + new Vector3(3, 1, 0);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>();
        Wired<Gameplay_HealingSphere>(go).healingAmount = 50;
        go.SetActive(true);
        EngineLoop.Run(120);
        Assert.Equal(breath + 3, attributes.breath);
        Assert.Equal(60, data.currentHitPoints);
        // The collider is disabled once the sphere has been collected. After 300 more steps the
        // object is destroyed, which Unity's == reports as null.
        Assert.False(go.GetComponent<Collider>().enabled);
        EngineLoop.Run(300);
        Assert.True(go == null);
    }

    [Fact]
    public void F7_BreathCloudDrop()
    {
        var world = World();
        PlayerData_Attributes.instance.IncreaseMaximumBreath(9);
        // Grants the talent by its field name and adds an enemy half a unit to the right. The
        // three steps come before breath is read as the baseline.
        C_Combat.Acquire(Character_CustomModule_Player_TalentsHandler.instance, "talent_breathCloudDrop");
        var attributes = Character_CustomModule_PlayerAttributesHandler.instance;
        var prey = C_Combat.Enemy(world.player.transform.position + Vector3.right * 0.5f);
        EngineLoop.Run(3);
        float breath = attributes.breath;
        // The cloud is looked up right after the kill. Breath is expected unchanged 20 steps later
        // and up by 1 after 20 more. After 400 more the cloud is destroyed; the null check also
        // passes if no cloud was found.
        prey.Kill(); // a kill not by parry drops the cloud
        var cloud = EffectHandler.instance.getProjectilesCarrier.GetComponentInChildren<Gameplay_Talent_BreathCloudDrop>();
        EngineLoop.Run(20);
        Assert.Equal(breath, attributes.breath);
        EngineLoop.Run(20);
        Assert.Equal(breath + 1, attributes.breath);
        EngineLoop.Run(400);
        Assert.True(cloud == null);
    }

    [Fact]
    public void F8_CurrencyDraining()
    {
        var world = World();
        var draining = Character_CustomModule_Player_CurrencyDraining.instance;

        var corpse = new GameObject("Corpse");
        corpse.SetActive(false);
        // The corpse has a renderer with its own material, 5 currency and 3 ticks. EnableDraining
        // is called after activation.
        corpse.transform.position = world.player.transform.position + new Vector3(1, 0.5f, 0);
        corpse.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Corpse"));
        var drainable = Wired<Gameplay_Drainable>(corpse);
        drainable.currencyAmount = 5;
        drainable.currencyTicksLeft = 3;
        corpse.SetActive(true);
        drainable.EnableDraining();
        int currency = PlayerData_Inventory.instance.getCurrencyAmount;
        // After 70 steps the corpse is destroyed and removed from the draining list. It leaves
        // three currency drops, sorted before comparing so spawn order does not matter. Their
        // amounts 0, 0 and 5 add up to the 5 stored.
        EngineLoop.Run(70);
        Assert.True(corpse == null);
        Assert.Empty(draining.drainables);
        var shards = Object.FindObjectsOfType<Gameplay_CurrencyDrop>();
        Assert.Equal(new[] { 0f, 0f, 5f }, shards.Select(s => s.currencyAmount).OrderBy(a => a));
        EngineLoop.Run(180);
        Assert.Equal(currency + 5, PlayerData_Inventory.instance.getCurrencyAmount);
    }

    [Fact]
    public void F9_DeadVesselRecovery()
    {
        var world = World();
        var data = SyncHandler.getGeneralData;
        // Sets up an active dead vessel at (4, 1, 0) holding 20 ardor. UpdateDroppedCurrency moves
        // the vessel there and enables its collider.
        data.deadVessel_isActive = true;
        data.deadVessel_point = new Vector3(4, 1, 0);
        data.deadVessel_ardorAmount = 20;
        var vessel = Gameplay_Player_DroppedCurrency.instance;
        SceneLoader.Set(vessel, "fullArdorReturnTalent", ScriptableObject.CreateInstance<Data_Talent>());
        vessel.UpdateDroppedCurrency();
        Assert.Equal(new Vector3(4, 1, 0), vessel.transform.position);
        Assert.True(vessel.GetComponent<Collider>().enabled);

        var attributes = Character_CustomModule_PlayerAttributesHandler.instance;
        int ardor = attributes.ardor;
        world.player.getCharacterData.currentHitPoints = 10;
        // A hit from the player clears the active flag and disables the collider. After 40 steps,
        // hit points go from 10 to 40 and ardor rises by 10 of the 20 stored, with a fresh talent
        // set as the full-return talent.
        vessel.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, world.player)));
        Assert.False(data.deadVessel_isActive);
        Assert.False(vessel.GetComponent<Collider>().enabled);
        EngineLoop.Run(40);
        Assert.Equal(40, world.player.getCharacterData.currentHitPoints);
        Assert.Equal(ardor + 10, attributes.ardor);
    }

    [Fact]
    public void F10_TradeWindow()
    {
        var world = World();
        var inventory = PlayerData_Inventory.instance;
        var gem = Item<Data_Item_Simple_Reagent>("Gem", 10);
        var coal = Item<Data_Item_Simple_Reagent>("Coal");
        var stone = Item<Data_Item_Simple>("Stone", 10);
        // The alluring ore costs 0 and contains coal. The player starts with 20 currency and one
        // alluring ore. The table offers 2 gems and 1 stone at 10 each.
        var ore = Item<Data_Item_Simple_Reagent_AlluringOre>("Alluring Ore", 0);
        SceneLoader.Set(ore, "itemContained", coal);
        inventory.ModifyCurrency(20);
        inventory.GiveItem(ore);
        var table = ScriptableObject.CreateInstance<Profile_TradeTable>();
        SceneLoader.Set(table, "nameTerm", "Vendor");
        SceneLoader.Set(table, "canCrackAlluringOres", true);
        SceneLoader.Set(table, "tradeOffers", new[] { (Profile_TradeTable.TradeOffer)Boxed(new Profile_TradeTable.TradeOffer(1),
            "isAlluringOre", false, "item", gem, "infiniteQuantity", false, "quantity", 2, "offerID", "G1"),
            (Profile_TradeTable.TradeOffer)Boxed(new Profile_TradeTable.TradeOffer(1),
            "isAlluringOre", false, "item", stone, "infiniteQuantity", false, "quantity", 1, "offerID", "S1") });

        var window = GUI_Menu_TradeWindow.instance;
        var frames = (GUI_Menu_TradeWindow_Item[])SceneLoader.Get(window, "itemFrames");
        var confirm = (Button)SceneLoader.Get(window, "confirmationPrompt_confirmButton");
        var prompt = (GameObject)SceneLoader.Get(window, "confirmationPromptCarrier");
        var text = new System.Func<object, string, string>((o, field) => ((TextMeshProUGUI)SceneLoader.Get(o, field)).text);

        bool ended = false;
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu, true);
        GUI_Menu_TradeWindow.instance.StartTrading(table, null, () => ended = true);
        // Because the table can crack alluring ores, frame 0 holds the reference alluring ore and
        // the offers shift to frames 1 and 2.
        Assert.Same(world.parameters.getItemParameters.getReferenceAlluringOre, frames[0].getItem);
        Assert.Same(gem.getIcon, ((Image)SceneLoader.Get(frames[1], "itemIcon")).sprite);
        Assert.Equal("10", text(frames[1], "itemPrice"));
        Assert.Equal("2", text(frames[1], "itemQuantity"));
        Assert.Equal("20", text(window, "currencyAmountText"));

        // Clicking a frame opens the prompt, and confirming closes it. Buying a gem takes 20 to 10
        // currency and the gem offer from 2 to 1. It also raises the global flag named from the
        // table's nameTerm and the offer's ID.
        EventSystemHost.Click(frames[1].gameObject);
        Assert.True(prompt.activeSelf);
        EventSystemHost.Click(confirm.gameObject);
        Assert.False(prompt.activeSelf);
        Assert.Equal(10, inventory.getCurrencyAmount);
        Assert.Equal(1, inventory.GetItemMeta(gem).quantity);
        Assert.Equal("1", text(frames[1], "itemQuantity"));
        Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Vendor: Purchased: G1"));

        // The stone uses the remaining 10 currency, and the held alluring ore is untouched.
        EventSystemHost.Click(frames[2].gameObject);
        EventSystemHost.Click(confirm.gameObject);
        Assert.Equal(1, inventory.GetAlluringOresCount());
        Assert.Equal(1, inventory.GetItemMeta(stone).quantity);

        // Frame 0 cracks the held ore: the coal it contains is added and the alluring ore count
        // drops to 0. Cancel plus a step ends trading, runs the callback and hides the window.
        EventSystemHost.Click(frames[0].gameObject);
        EventSystemHost.Click(confirm.gameObject);
        Assert.Equal(1, inventory.GetItemMeta(coal).quantity);
        Assert.Equal(0, inventory.GetAlluringOresCount());
        Press("Cancel");
        EngineLoop.Step();
        Assert.True(ended);
        Assert.False(((GameObject)SceneLoader.Get(window, "graphicCarrier")).activeSelf);
    }

    [Fact]
    public void F2_CharacterEquipment()
    {
        var world = World();
        var graphic = EngineLoop.CreatePrefab("Sword Graphic");
        graphic.AddComponent<WeaponGraphicHandler>();
        var sword = Item<Data_Item_Equipable_Weapon_Melee>("Sword");
        sword.weaponGraphics = new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(graphic, "HandRight") };
        // Expects 12 for this sword at level 2, compared to three decimal places.
        Assert.Equal(12f, CharacterEquipmentHandler.GetWeaponDamage(sword, 2, true), 3);

        var inventory = PlayerData_Inventory.instance;
        // Equipping spawns the graphic prefab into the HandRight socket and sets the character's
        // weaponPower to 10. Unequipping is checked after a step: the graphic is gone, the slot
        // data is empty and weaponPower is 0.
        inventory.getEquippedItems.EquipItem(inventory.GiveItem(sword));
        var equipment = world.player.getEquipmentHandler;
        Assert.Same(sword, equipment.getCurrentWeaponData);
        var socket = world.player.getGraphicHandler.GetGraphicSocket("HandRight").getSocketTransform;
        var weapon = socket.GetComponentInChildren<WeaponGraphicHandler>();
        Assert.Equal(new[] { weapon }, equipment.getCurrentlyEquippedWeaponGraphicHandlers);
        Assert.Equal(10f, SceneLoader.Get(world.player.getCharacterData, "weaponPower"));

        inventory.getEquippedItems.UnequipSlot(Slot.MainWeapon);
        EngineLoop.Step();
        Assert.True(weapon == null);
        Assert.Null(equipment.GetEquipmentSlotData(Slot.MainWeapon).itemData);
        Assert.Equal(0f, SceneLoader.Get(world.player.getCharacterData, "weaponPower"));

        var flask = Item<Data_Item_Consumable_Simple>("Flask");
        var flaskGraphic = EngineLoop.CreatePrefab("Flask Graphic");
        flaskGraphic.AddComponent<ConsumableGraphicHandler>();
        SceneLoader.Set(flask, "consumableGraphicPrefab", flaskGraphic.GetComponent<ConsumableGraphicHandler>());
        SceneLoader.Set(flask, "action", ScriptableObject.CreateInstance<Data_Character_Action>());
        inventory.GiveItem(flask, 3);
        // Using the flask puts its graphic in the HandLeft socket but leaves the quantity at 3.
        // The quantity only changes on item animation events, and the two events here lower it
        // once, from 3 to 2.
        Assert.True(world.player.UseConsumable(flask));
        var hand = world.player.getGraphicHandler.GetGraphicSocket("HandLeft").getSocketTransform;
        Assert.Same(equipment.getCurrentConsumableGraphicHandler, hand.GetComponentInChildren<ConsumableGraphicHandler>());
        Assert.Equal(3, inventory.GetItemMeta(flask).quantity);
        world.player.getGraphicHandler.Item(ScriptableObject.CreateInstance<Data_AnimationEvent_Item>());
        world.player.getGraphicHandler.Item(ScriptableObject.CreateInstance<Data_AnimationEvent_Item>());
        Assert.Equal(2, inventory.GetItemMeta(flask).quantity);

        var axe = Item<Data_Item_Equipable_Weapon_Melee>("Axe");
        // The sword goes back to MainWeapon and the axe to SecondWeapon. After SwapWeapons, the
        // slots are exchanged and the equipment handler's current weapon follows the new main
        // slot.
        inventory.getEquippedItems.EquipItem(inventory.GetItemMeta(sword));
        inventory.getEquippedItems.EquipItem(inventory.GiveItem(axe), Slot.SecondWeapon);
        inventory.SwapWeapons();
        Assert.Same(axe, inventory.GetItemMetaFromSlot(Slot.MainWeapon).getItem);
        Assert.Same(sword, inventory.GetItemMetaFromSlot(Slot.SecondWeapon).getItem);
        Assert.Same(axe, equipment.getCurrentWeaponData);

        var blade = Item<Data_Item_Equipable_Weapon_Melee>("Blade");
        // This prefab has no WeaponGraphicHandler, yet its "(Clone)" is still expected under the
        // socket by name and gone after unequipping and a step.
        blade.weaponGraphics = new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(EngineLoop.CreatePrefab("Bare Blade"), "HandRight") };
        inventory.getEquippedItems.EquipItem(inventory.GiveItem(blade), Slot.MainWeapon);
        Assert.NotNull(socket.Find("Bare Blade(Clone)"));
        inventory.getEquippedItems.UnequipSlot(Slot.MainWeapon);
        EngineLoop.Step();
        Assert.Null(equipment.getCurrentWeaponData);
        Assert.Null(socket.Find("Bare Blade(Clone)"));

        var parryHeal = CharacterModifierHandler.ModifierStatType.ParryHeal;
        float heal = world.player.getModifierHandler.GetModifierValue(parryHeal);
        // A set bonus of +10 ParryHeal is shared by chest, legs and hands. The helm has no set.
        // With all four equipped, ParryHeal is expected exactly 10 above the starting value.
        var set = ScriptableObject.CreateInstance<Data_ArmorSet>();
        SceneLoader.Set(set, "setBonuses", new[] { (Data_ArmorSet.SetBonus)Boxed(new Data_ArmorSet.SetBonus(), "bonusType", Data_ArmorSet.SetBonus.BonusType.StatsModifier,
            "modifiedStats", new Dictionary<CharacterModifierHandler.ModifierStatType, float> { { parryHeal, 10f } }) });
        foreach (var piece in new Data_Item_Equipable_Armor[] { Item<Data_Item_Equipable_Armor_Chest>("Coat"), Item<Data_Item_Equipable_Armor_Legs>("Greaves"), Item<Data_Item_Equipable_Armor_Hands>("Gloves") })
        {
            piece.SetNewArmorSet(set);
            inventory.getEquippedItems.EquipItem(inventory.GiveItem(piece));
        }
        var helm = Item<Data_Item_Equipable_Armor_Head>("Helm");
        SceneLoader.Set(helm, "hideHeadEffects", false); // the player's graphic has no "Head Effects" socket
        inventory.getEquippedItems.EquipItem(inventory.GiveItem(helm));
        Assert.Equal(heal + 10f, world.player.getModifierHandler.GetModifierValue(parryHeal));
    }

    [Fact]
    public void F12_InventoryScreen()
    {
        World();
        var inventory = PlayerData_Inventory.instance;
        inventory.ModifyCurrency(500);
        // A meta whose item is null and whose ID is not in any table. The bag is expected to skip
        // it and list ore, axe, sword and one empty slot on one page, even though the sword was
        // given before the axe.
        var ore = inventory.GiveItem(Item<Data_Item_Simple_Reagent>("Ore"), 2);
        var sword = inventory.GiveItem(Item<Data_Item_Equipable_Weapon_Melee>("Sword"));
        var axe = inventory.GiveItem(Item<Data_Item_Equipable_Weapon_Melee>("Axe"));
        var lost = inventory.GiveItem(Item<Data_Item_Simple_Reagent>("Lost Ore"));
        SceneLoader.Set(lost, "item", null); // as a save loads it when the items' table no longer holds it
        SceneLoader.Set(lost, "itemID", "Removed Ore");
        var handler = Object.FindObjectOfType<GUI_Menu_InventoryHandler>(true);
        var bag = (GUI_Menu_Inventory_Item_BagSlot[])SceneLoader.Get(handler, "bagItems");
        // Indexes the equipment slots by the Slot enum's integer value, so the array order must
        // match the enum order.
        var weaponSlot = ((GUI_Menu_Inventory_Item_EquipmentSlot[])SceneLoader.Get(handler, "equipmentItems"))[(int)Slot.MainWeapon];
        var text = new System.Func<string, string>(field => ((TextMeshProUGUI)SceneLoader.Get(handler, field)).text);

        Press("Inventory");
        EngineLoop.Run(10);
        Assert.True(handler.gameObject.activeInHierarchy);
        Assert.Equal("500", text("currencyCounter"));
        Assert.Equal(new[] { ore, axe, sword, null }, bag.Select(b => b.getItemMeta));
        Assert.Equal("1/1", text("pagesText"));
        // The next category shows only the weapons, axe then sword.
        Press("NextCategory");
        EngineLoop.Run(2);
        Assert.Equal(new[] { axe, sword, null, null }, bag.Select(b => b.getItemMeta));

        // Clicking a bag slot and then the weapon slot equips the axe to MainWeapon. The right
        // click on the first bag slot, which is then expected to hold the sword, puts the sword in
        // SecondWeapon. Right-clicking the weapon slot empties MainWeapon.
        EventSystemHost.Click(bag[0].gameObject);
        EventSystemHost.Click(weaponSlot.gameObject);
        Assert.Same(axe, inventory.GetItemMetaFromSlot(Slot.MainWeapon));
        Assert.Same(axe, weaponSlot.getItemMeta);
        EngineLoop.Run(2);
        EventSystemHost.Click(bag[0].gameObject, PointerEventData.InputButton.Right);
        Assert.Same(sword, bag[0].getItemMeta);
        Assert.Same(sword, inventory.GetItemMetaFromSlot(Slot.SecondWeapon));
        EngineLoop.Run(2);
        EventSystemHost.Click(weaponSlot.gameObject, PointerEventData.InputButton.Right);
        Assert.Null(inventory.GetItemMetaFromSlot(Slot.MainWeapon));
        Press("Cancel");
        EngineLoop.Run(3);
        Assert.False(handler.gameObject.activeInHierarchy);
    }
}
