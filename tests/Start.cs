using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class Start
{
    [Fact]
    public void Start_RunsTheOpeningAndTakesInput()
    {
        EngineLoop.Reset();
        var shown = new List<string>();
        var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "grime-start-" + System.Guid.NewGuid().ToString("N"));
        var host = new Host(GameWorld.Build(folder), shown.Add);
        var player = host.world.player;
        Assert.True(player.didInit && player.getIsAlive && player.onGround);
        Assert.Contains(shown, l => l.StartsWith("player: at (0.00, 1.00) alive, on ground, HP 100/100"));
        // The singletons that the HUD, menus and level objects call through X.instance are in the scene, once each.
        foreach (var t in new[] { typeof(MusicHandler), typeof(UISelectionUtilities), typeof(GUI_BossHud), typeof(UIMessageHandler), typeof(GUI_KinMessageBoard), typeof(GUI_SpecialNotificationHandler),
            typeof(GUI_SkipTimer), typeof(GUI_InteractiveMessageHandler), typeof(GUI_DialogOptionsHandler), typeof(GUI_CheckpointOptionsMenu), typeof(GUI_Menu_TradeWindow), typeof(GUI_Menu_TeleportMenu),
            typeof(GUI_Menu_UpgradeWindow), typeof(GUI_Menu_GrowMenu), typeof(GUI_Menu_BestiaryHandler), typeof(GUI_Menu_ControlMapper), typeof(UI_ActionBarHandler), typeof(ObjectFadingHandler) })
            Assert.True(Object.FindObjectsOfType(t, true).Length == 1, t.Name);

        host.Feed("MoveDirection 1 30");
        Assert.True(player.transform.position.x > 1f);
        Assert.StartsWith("player: at (1.", shown[^1]);
        // A mistyped step is refused, and the host goes on.
        Assert.True(host.Feed("MoveDirection x 30"));
        Assert.Equal("not a step: MoveDirection x 30", shown[^1]);

        // A running jump: parts joined by ` + ` are pressed together.
        float y = player.transform.position.y, x = player.transform.position.x;
        host.Feed("MoveDirection 1 10 + Jump");
        for (int i = 0; i < 10; i++) host.Feed("");
        Assert.False(player.onGround);
        Assert.True(player.transform.position.y > y + 1f);
        Assert.True(player.transform.position.x > x + 1f);
        for (int i = 0; i < 200 && !player.onGround; i++) host.Feed("");
        Assert.True(player.onGround);
        Assert.Equal(y, player.transform.position.y, 2);
        Assert.False(host.Feed("quit"));

        // Quitting saves the game (SyncHandler, BinaryFormatter); the next start loads it back where the player stood.
        var at = player.transform.position;
        EngineLoop.Quit();
        EngineLoop.Reset();
        Assert.Equal(at, GameWorld.Build(folder).player.transform.position);

        // A save file names the types that its reader builds; the main menu's frames build only a save's own.
        EngineLoop.Quit();
        EngineLoop.Reset();
        using (var file = System.IO.File.Create(System.IO.Path.Combine(folder, "Save Files", "Character 2.gd")))
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, new NotASave());
        GameWorld.Build(folder, "Main Menu Scene");
        Assert.False(NotASave.built);
    }

    [System.Serializable] class NotASave { internal static bool built; [System.Runtime.Serialization.OnDeserialized] void Built(System.Runtime.Serialization.StreamingContext context) { built = true; } }

    // The game opens at the main menu: three save-slot frames; clicking the first starts a new character under control,
    // and returning to the menu shows its frames again, the first filled. A frame's delete button asks first; Yes deletes.
    // The settings' Quit Game ends the game.
    [Fact]
    public void Start_MainMenuChoosesACharacter()
    {
        EngineLoop.Reset();
        var shown = new List<string>();
        var host = new Host(GameWorld.Build(null, "Main Menu Scene"), shown.Add);
        Assert.Equal(new[] { "text Frame 1: Empty", "text Frame 2: Locked", "text Frame 3: Locked" }, shown);
        host.Feed("click Frame 1");
        Assert.Equal("Character 1", SyncHandler.currentCharacterFileName);
        Assert.Contains("player: at (0.00, 1.00) alive, on ground, HP 100/100, stamina 55/100, breath 0, ardor 0", shown);
        host.Feed("MoveDirection 1 30");
        Assert.StartsWith("player: at (1.", shown[^1]);

        // A button of the settings' main page, then the fade; false once the game has quit.
        bool Settings(string button)
        {
            host.Feed("Settings");
            for (int i = 0; i < 10; i++) host.Feed("");
            host.Feed("click " + button);
            return host.Feed("MoveDirection 0 70");
        }
        Settings("Return To Menu");
        Assert.Equal(new[] { "text Frame 1 Level: Level 0", "text Frame 1 Area: First Area", "text Frame 2: Empty", "text Frame 3: Locked" }, shown.TakeLast(4));

        host.Feed("click Frame 2");
        Settings("Return To Menu");
        var file = System.IO.Path.Combine(SyncHandler.getSaveFilesFolder, "Character 2" + SyncHandler.savingFormat);
        host.Feed("click Frame 2 Delete");
        host.Feed("click No");
        Assert.True(System.IO.File.Exists(file));
        host.Feed("click Frame 2 Delete");
        host.Feed("click Yes");
        Assert.False(System.IO.File.Exists(file));
        Assert.Equal(new[] { "text Frame 2: Empty", "text Frame 3: Locked" }, shown.TakeLast(2));
        host.Feed("click Frame 2 Delete"); // an empty frame has no character to delete
        host.Feed("click Yes");
        Assert.Equal("nothing active is named Yes", shown[^1]);

        // The settings' Quit Game: after the fade the game quits, saving, which ends the host's input.
        file = System.IO.Path.Combine(SyncHandler.getSaveFilesFolder, "Character 1" + SyncHandler.savingFormat);
        var saved = System.IO.File.GetLastWriteTimeUtc(file);
        host.Feed("click Frame 1");
        Assert.False(Settings("Quit Game"));
        Assert.True(System.IO.File.GetLastWriteTimeUtc(file) > saved);
    }

    // The settings' Destroy Vessel: on the ground the player plays its state, whose clip's event kills; in the air it kills at once.
    [Fact]
    public void Start_SettingsDestroyVessel()
    {
        foreach (var air in new[] { false, true })
        {
            EngineLoop.Reset();
            var host = new Host(GameWorld.Build(), _ => { });
            var player = host.world.player;
            if (air) host.Feed("Jump 1 5");
            host.Feed("Settings");
            host.Feed("click Destroy Vessel");
            Assert.Equal(air, !player.getIsAlive);
            if (air) continue;
            Assert.True(player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Destroy Vessel"));
            player.getGraphicHandler.Special(ScriptableObject.CreateInstance<Data_AnimationEvent_Special_Consumable_KillConsumer>());
            Assert.False(player.getIsAlive);
        }
    }

    // The menus a player opens from the start close again on Cancel, through each panel's own handler.
    [Fact]
    public void Start_MenusOpenAndCloseFromInput()
    {
        EngineLoop.Reset();
        var shown = new List<string>();
        var host = new Host(GameWorld.Build(), shown.Add);
        // TalentTree opens the hunt page (the bestiary beside the talent tree), which closes on Cancel and on TalentTree again.
        foreach (var (menu, close) in new[] { ("Inventory", "Cancel"), ("Map", "Cancel"), ("Settings", "Cancel"), ("TalentTree", "Cancel"), ("TalentTree", "TalentTree") })
        {
            host.Feed(menu);
            for (int i = 0; i < 10; i++) host.Feed("");
            Assert.Equal("menu: " + (menu == "TalentTree" ? "Talent Tree" : menu) + " Panel", shown.FindLast(l => l.StartsWith("menu:")));
            host.Feed(close);
            for (int i = 0; i < 30; i++) host.Feed("");
            Assert.Equal("menu: closed", shown.FindLast(l => l.StartsWith("menu:")));
        }

        // The pointer: a right click on the map opens its custom-marker panel, a left click closes it.
        host.Feed("Map");
        var markers = Object.FindObjectOfType<MapMarkers>();
        host.Feed("click Map Panel right");
        Assert.True(markers.getIsCustomMarkersPanelOpen);
        host.Feed("click Map Panel");
        Assert.False(markers.getIsCustomMarkersPanelOpen);
    }
}
