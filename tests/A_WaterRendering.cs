/*
 * Exercises the game's rendering, camera, lighting and effect scripts on the stub engine, with one
 * xUnit fact per feature. Each fact calls EngineLoop.Reset first, then advances time with
 * EngineLoop.Step or Run and asserts on state after a known number of frames; the frame counts in
 * the assertions fit 60 frames per simulated second. Scenes are either built from bare objects
 * inside the fact or come from World(), which builds the game's opening. Scripts are usually
 * configured through SceneLoader.Set while their object is still inactive. Volume and Enter
 * trigger level volumes by moving the volume onto the player and back out to Far. Parallel runs
 * are switched off because the facts share the engine loop and the game's static instance
 * singletons.
 */
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using EZCameraShake;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.Water;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class A_WaterRendering
{
    /// <summary>
    /// Tagged MainCamera so Camera.main resolves to it; the z of -10 puts it 10 units from the z =
    /// 0 plane, and the near-field numbers in A2 depend on that distance.
    /// </summary>
    static Camera NewCamera(string name = "Main Camera")
    {
        var go = new GameObject(name);
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }

    // The game's opening (managers, camera, player standing on the ground at its starting point).
    internal static GameWorld World()
    {
        var w = GameWorld.Build();
        // Runs 150 frames after building, so each fact starts after the opening's first frames
        // have played out rather than on the frame the scene was made.
        EngineLoop.Run(150);
        return w;
    }

    // A level volume (a box trigger) placed away from the player; Enter/Leave move it onto the player and away.
    internal static readonly Vector3 Far = new Vector3(50, 0, 0);
    /// <summary>
    /// Builds a 4×4×4 box trigger and the volume script T on an inactive object, writes the given
    /// fields by name, and only then activates it, so by Unity's rules the script's Awake and
    /// OnEnable already see the fields set.
    /// </summary>
    internal static T Volume<T>(Vector3 at, params (string field, object value)[] fields) where T : Volume_Base
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 4, 4);
        var volume = go.AddComponent<T>();
        foreach (var (field, value) in fields) SceneLoader.Set(volume, field, value);
        go.SetActive(true);
        return volume;
    }
    /// <summary>
    /// Moves the volume rather than the player; with enter false it goes back to Far, 50 units
    /// along x. The three frames let the trigger raise its enter or exit callbacks before the
    /// caller asserts.
    /// </summary>
    internal static void Enter(Component volume, bool enter = true)
    {
        volume.transform.position = enter ? Character_CustomModule_PlayerController.playerCharacter.transform.position : Far;
        EngineLoop.Run(3);
    }

    [Fact]
    public void A1_BlobShadowProjector()
    {
        EngineLoop.Reset();
        var cam = NewCamera();
        var projector = new GameObject("Blob Shadow").AddComponent<AGClassicShadowProjector>();
        projector.transform.position = new Vector3(1, 2, 3);
        var receiver = new GameObject("Receiver");
        receiver.AddComponent<MeshRenderer>();
        var renderer = receiver.AddComponent<AGClassicShadowProjectorRenderer>();
        renderer.LigthMesh = new Mesh();
        renderer.LightMaterial = new Material(Shader.Find("Hidden/Shadow"));

        EngineLoop.Step();

        // The projector's radius is 10, and the draw matrix places the mesh at the projector's
        // position (1, 2, 3) with an x scale of 20, twice that radius.
        Assert.Equal(10f, projector.Radius, 3);
        var buffer = cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha).Single();
        Assert.Equal("##AGClassicShadowProjector", buffer.name);
        var draw = buffer.commands.Single(c => c.op == "DrawMesh");
        var matrix = (Matrix4x4)draw.args[1];
        Assert.Equal(new Vector3(1, 2, 3), matrix.MultiplyPoint(Vector3.zero));
        Assert.Equal(20f, matrix.MultiplyVector(Vector3.right).x, 3);
        // The vector's second component repeats the radius of 10.
        Assert.Equal(new Vector4(0.01f, 10f, 0, 0), (Vector4)buffer.commands.Single(c => c.op == "SetGlobalVector").args[1]);

        EngineLoop.Step();
        // A second frame must not add a second buffer to the camera.
        Assert.Single(cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha));
        Object.DestroyImmediate(projector.gameObject);
        EngineLoop.Step();
        // With the projector destroyed, the same buffer object stays on the camera but no longer
        // holds a DrawMesh command.
        Assert.DoesNotContain(buffer.commands, c => c.op == "DrawMesh");
    }

    [Fact]
    public void A2_NearFieldDarkening()
    {
        EngineLoop.Reset();
        var cam = NewCamera();
        cam.farClipPlane = 100;
        var excluded = new GameObject("Excluded");
        var excludedMesh = excluded.AddComponent<MeshFilter>();
        excludedMesh.sharedMesh = new Mesh();
        excluded.AddComponent<NearFieldDarkeningExclusionObject>().MeshFilter = excludedMesh;

        var go = new GameObject("Near Field Darkening");
        // The object stays inactive until every reference is assigned, so the renderer's start-up
        // code sees them all.
        go.SetActive(false);
        go.AddComponent<MeshRenderer>();
        var plane = go.AddComponent<MeshFilter>();
        plane.sharedMesh = new Mesh();
        var darkening = go.AddComponent<NearFieldDarkeningRenderer>();
        darkening.NearFarPlane = plane;
        darkening.NearFieldDarkeningShader = Shader.Find("Hidden/NearFieldDarkening");
        darkening.NearFieldDarkeningExclusionMaskShader = Shader.Find("Hidden/NearFieldDarkeningExclusion");
        darkening.ReferenceCamera = cam;
        darkening.NearStart = 0.2f;
        darkening.NearEnd = 5f;
        go.SetActive(true);

        EngineLoop.Step();

        var buffer = cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha).Single();
        Assert.Equal("##AGNearDarkeningCommandBuffer", buffer.name);
        // Global returns the value a SetGlobalFloat command wrote for the named shader property.
        float Global(string name) => (float)buffer.commands.Single(c => c.op == "SetGlobalFloat" && (int)c.args[0] == Shader.PropertyToID(name)).args[1];
        // Both expected values equal (10 + distance) / farClipPlane with the camera 10 units from
        // z = 0: (10 + 0.2) / 100 = 0.102 and (10 + 5) / 100 = 0.15.
        Assert.Equal(0.102f, Global("_nfStart01"), 4);
        Assert.Equal(0.15f, Global("_nfEnd01"), 4);
        Assert.Equal(0.5f, Global("_Intensity"), 4);
        var draws = buffer.commands.Where(c => c.op == "DrawMesh").ToList();
        Assert.Equal(2, draws.Count);
        // The exclusion object's mesh is drawn first, ahead of the darkening plane.
        Assert.Same(excludedMesh.sharedMesh, draws[0].args[0]);
        var darkeningMaterial = (Material)draws[1].args[2];
        Assert.True(darkeningMaterial.IsKeywordEnabled("LIGHT_POW"));

        // Deactivation takes the buffer off the camera at once, without a frame being stepped.
        go.SetActive(false);
        Assert.Empty(cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha));
    }

    [Fact]
    public void A3_ShaderParameterAnimators()
    {
        EngineLoop.Reset();
        // A fixed seed makes the random cutoff offset repeatable between runs.
        Random.InitState(3);
        NewCamera();
        var swirlGo = new GameObject("Swirl");
        swirlGo.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Swirl"));
        var swirl = swirlGo.AddComponent<PlayerSwirlManager>();
        swirl.isEnabled = true;
        swirl.rotationSpeed = new Vector3(0, 0, 90);
        swirl.cutoffSpeed = 2f;
        var glowGo = new GameObject("Rim");
        glowGo.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Rim"));
        var glow = glowGo.AddComponent<Shader_RimGlow>();
        glow.xModAdd = 0.25f;
        glow.xModMult = 2f;

        EngineLoop.Run(30);

        var swirlMaterial = swirlGo.GetComponent<Renderer>().material;
        Assert.InRange(swirlMaterial.GetFloat("_CutoutTimeOffset"), 0f, 100f);
        Assert.NotEqual(0f, swirlMaterial.GetFloat("_CutoutTimeOffset"));
        // 90 degrees per second over 30 frames of 1/60 s gives 45 degrees, checked to whole
        // degrees.
        Assert.Equal(45f, swirlGo.transform.localEulerAngles.z, 0);
        float first = swirlMaterial.GetFloat("_Cutoff");
        EngineLoop.Run(20);
        Assert.InRange(swirlMaterial.GetFloat("_Cutoff"), 0.2f, 1f);
        // _Cutoff keeps changing: 20 frames later it differs from the first reading but stays
        // within 0.2 to 1.
        Assert.NotEqual(first, swirlMaterial.GetFloat("_Cutoff"));
        // With xModAdd 0.25 and xModMult 2, the expected _xAdd is (0.5 + 0.25) × 2 = 1.5.
        Assert.Equal((0.5f + 0.25f) * 2f, glowGo.GetComponent<Renderer>().material.GetFloat("_xAdd"), 3);
    }

    [Fact]
    public void A4_WaterDisplacementKeywords()
    {
        EngineLoop.Reset();
        var water = new GameObject("Water");
        // Adding GerstnerDisplace also leaves a WaterBase on the object, and enabling or disabling
        // it flips the global keyword pair at once, with no frame stepped.
        var displace = water.AddComponent<GerstnerDisplace>();
        Assert.NotNull(water.GetComponent<WaterBase>());
        Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
        Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
        displace.enabled = false;
        Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
        Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
    }
    [Fact]
    public void A5_ShockwaveMaterialPulse()
    {
        EngineLoop.Reset();
        GameWorld.Build();
        var shockwaves = ShockwaveEffectHandler.instance;
        var go = new GameObject("Pulsing Rock");
        go.SetActive(false);
        go.transform.position = new Vector3(1, 0, 0);
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Pulse"));
        var modifier = go.AddComponent<MaterialModifier>();
        // The modifier gets a single default dictionary entry.
        SceneLoader.Set(modifier, "dictionary", new[] { new MaterialModifier.Dictionary() });
        go.SetActive(true);
        var material = go.GetComponent<Renderer>().material;
        // The copy at x = 29 lies far from the shockwave's origin and must keep _FloatProperty at
        // 0.
        var far = Object.Instantiate(go, new Vector3(29, 0, 0), Quaternion.identity);

        // The rock at x = 1 reaches the full value 1 immediately, sits between 0.3 and 0.7 after
        // 60 frames, and is back to 0 by frame 130.
        shockwaves.CreateShockwave(Vector3.zero, 5f, 1f);
        Assert.Equal(1f, material.GetFloat("_FloatProperty"), 3);
        Assert.Equal(0f, far.GetComponent<Renderer>().material.GetFloat("_FloatProperty"));
        EngineLoop.Run(60);
        Assert.InRange(material.GetFloat("_FloatProperty"), 0.3f, 0.7f);
        EngineLoop.Run(70);
        Assert.Equal(0f, material.GetFloat("_FloatProperty"));
    }

    [Fact]
    public void A6_CameraZoomRotationAndReset()
    {
        EngineLoop.Reset();
        var w = World();
        var cam = Camera.main.transform;
        float z = cam.position.z;

        // A zoom of -5 over 2: after 60 frames z is partway toward the target, and after 360
        // frames it equals z - 5 exactly.
        CameraZoomer.instance.SetNewZoom(-5f, 2f);
        EngineLoop.Run(60);
        Assert.InRange(cam.position.z, z - 4.9f, z - 0.5f);
        EngineLoop.Run(300);
        Assert.Equal(z - 5f, cam.position.z);
        // ResetZoom(true) returns z to its start at once, without any frames.
        CameraZoomer.instance.ResetZoom(true);
        Assert.Equal(z, cam.position.z);

        // Rotation follows the same pattern: partway after 30 frames, and 10 degrees about y after
        // 330.
        CameraRotator.instance.AddRotation(new Vector3(0, 10, 0), 2f);
        EngineLoop.Run(30);
        Assert.InRange(cam.eulerAngles.y, 0.5f, 9.5f);
        EngineLoop.Run(300);
        Assert.Equal(10f, cam.eulerAngles.y, 2);

        var proCamera = cam.GetComponent<ProCamera2D>();
        proCamera.AddCameraTarget(new GameObject("Boss").transform);
        var bounds = cam.gameObject.AddComponent<ProCamera2DNumericBoundaries>();
        bounds.UseLeftBoundary = bounds.UseTopBoundary = true;
        CameraZoomer.instance.SetNewZoom(3f, 2f);
        EngineLoop.Run(20);
        // A boss target, two numeric boundaries and a new zoom are layered on first, so
        // RestoreCamera has something to undo in each area.
        CameraRestorer.RestoreCamera();
        // Without any stepping, RestoreCamera leaves the player as the only target with offset
        // (0.75, 0), turns both boundaries off, and puts zoom and rotation back to their start.
        Assert.Same(w.player.transform, proCamera.CameraTargets.Single().TargetTransform);
        Assert.Equal(new Vector2(0.75f, 0), proCamera.CameraTargets[0].TargetOffset);
        Assert.False(bounds.UseLeftBoundary || bounds.UseTopBoundary);
        Assert.Equal(z, cam.position.z);
        Assert.Equal(Quaternion.identity, cam.rotation);
    }

    [Fact]
    public void A7_CameraAuxiliaries()
    {
        EngineLoop.Reset();
        var w = World();
        var main = Camera.main;
        var second = new GameObject("Second Camera");
        var secondCamera = second.AddComponent<Camera>();
        // The second camera, a shadow projector child of the main camera at z 5, and a handheld
        // effect object get one frame to start up before the main camera changes.
        second.AddComponent<CameraSecond>();
        var projector = new GameObject("Shadow Projector");
        projector.transform.position = new Vector3(0, 0, 5);
        projector.transform.SetParent(main.transform);
        projector.AddComponent<Camera_ShadowProjector>();
        var handheld = new GameObject("Handheld", typeof(CameraHandheldEffectHandler)).transform;
        EngineLoop.Step();

        main.fieldOfView = 50f;
        main.transform.position = new Vector3(3, 4, -12);
        EngineLoop.Step();
        Assert.Equal(50f, secondCamera.fieldOfView);
        // The projector child follows the camera's x and y (3, 4) but holds world z at 5 rather
        // than the camera's -12.
        Assert.Equal(new Vector3(main.transform.position.x, main.transform.position.y, 5), projector.transform.position);
        // The handheld effect reparents itself under the player's graphic handler; over 60 frames
        // its local position changes but stays within one unit on x and y.
        Assert.Same(w.player.getGraphicHandler.transform, handheld.parent);
        var first = handheld.localPosition;
        EngineLoop.Run(60);
        Assert.NotEqual(first, handheld.localPosition);
        Assert.InRange(handheld.localPosition.x, -1f, 1f);
        Assert.InRange(handheld.localPosition.y, -1f, 1f);
    }

    [Fact]
    public void A8_CameraControlVolumes()
    {
        EngineLoop.Reset();
        World();
        var proCamera = ProCamera2D.Instance;
        var positioning = Volume<Volume_CameraPositioning>(Far, ("zoom", 2f), ("positionOffset", new Vector2(0, 1)), ("rotation", new Vector3(0, 10, 0)));
        // The target z is read before entering, so the zoom of 2 can be checked as an offset from
        // it.
        float z = CameraZoomer.instance.getTargetZ;
        Enter(positioning);
        // Inside the volume, the offset is stored under the key CameraPositioning, the target z
        // grows by 2, and the rotator holds (0, 10, 0); leaving removes the key and restores both.
        Assert.Equal(new Vector2(0, 1), proCamera.CameraOffsets["CameraPositioning"]);
        Assert.Equal(z + 2f, CameraZoomer.instance.getTargetZ);
        Assert.Equal(new Vector3(0, 10, 0), CameraRotator.instance.getCurrentRotation);
        Enter(positioning, false);
        Assert.False(proCamera.CameraOffsets.ContainsKey("CameraPositioning"));
        Assert.Equal(z, CameraZoomer.instance.getTargetZ);
        Assert.Equal(Vector3.zero, CameraRotator.instance.getCurrentRotation);

        var wind = Volume<Volume_CameraWindZone>(Far);
        Enter(wind);
        // Entering the wind zone starts exactly one shake instance, still shaking after 120
        // frames; 200 frames after leaving, it has stopped and been removed from the list.
        var shake = CameraShaker.Instance.ShakeInstances.Single();
        EngineLoop.Run(120);
        Assert.True(shake.IsShaking);
        Enter(wind, false);
        EngineLoop.Run(200);
        Assert.False(shake.IsShaking);
        Assert.Empty(CameraShaker.Instance.ShakeInstances);

        var block = Volume<Volume_Player_BlockCameraLookHeight>(Far);
        // Holds the LookHeight axis at 1 for 60 frames and reports whether a Look camera offset
        // appeared, then releases the axis and waits 5 frames so each call starts from rest.
        bool LooksUp()
        {
            HostInput.SetAxis("LookHeight", 1f);
            EngineLoop.Run(60);
            bool looks = proCamera.CameraOffsets.ContainsKey("Look");
            HostInput.SetAxis("LookHeight", 0f);
            EngineLoop.Run(5);
            return looks;
        }
        Enter(block);
        Assert.False(LooksUp());
        // Opening and closing menu 3 must not lift the block while the player is still inside the
        // volume.
        GUI_ControlPanel.instance.OpenMenu(3);
        GUI_ControlPanel.instance.CloseMenu();
        EngineLoop.Run(10);
        Assert.False(LooksUp());
        Enter(block, false);
        Assert.True(LooksUp());
    }

    [Fact]
    public void A9_CameraLightTransition()
    {
        EngineLoop.Reset();
        var cam = NewCamera();
        var lightGo = new GameObject("Camera Light");
        var light = lightGo.AddComponent<Light>();
        lightGo.AddComponent<Camera_Light>();
        EngineLoop.Step();

        // The light changes with the camera's travel. After 2.5 of the 5 units, a light starting
        // at intensity 1, spot angle 30 and white sits halfway toward 2, 40 and red (1.5, 35,
        // green 0.5). Another 2.5 units completes the change.
        Camera_Light.instance.ApplyNewSettings(2f, 10f, 40f, Color.red, 5f);
        cam.transform.position += new Vector3(2.5f, 0, 0);
        EngineLoop.Run(10);
        Assert.Equal(1.5f, light.intensity, 3);
        Assert.Equal(35f, light.spotAngle, 3);
        Assert.Equal(0.5f, light.color.g, 3);
        cam.transform.position += new Vector3(2.5f, 0, 0);
        EngineLoop.Run(2);
        Assert.Equal(2f, light.intensity, 3);
        Assert.Equal(Color.red, light.color);
    }

    [Fact]
    public void A16_TransformHelpers()
    {
        EngineLoop.Reset();
        var parent = new GameObject("Parent").transform;
        var child = new GameObject("Fixed Z");
        child.SetActive(false);
        child.transform.SetParent(parent);
        child.transform.position = new Vector3(1, 2, 3);
        var setZ = child.AddComponent<Gameplay_SetWorldZ>();
        // x and y come from the parent and z is forced to -15. The child's (1, 2, 3) becomes (0,
        // 0, -15) under a parent at the origin, then (5, 6, -15) once the parent moves to (5, 6,
        // 2), whose z is ignored.
        SceneLoader.Set(setZ, "setOnUpdate", true);
        SceneLoader.Set(setZ, "positionAccordingToParent", true);
        child.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(new Vector3(0, 0, -15), child.transform.position);
        parent.position = new Vector3(5, 6, 2);
        EngineLoop.Step();
        Assert.Equal(new Vector3(5, 6, -15), child.transform.position);

        var w = World();
        var tilt = new GameObject("Tilted Graphic");
        tilt.SetActive(false);
        tilt.transform.SetParent(w.player.getGraphicHandler.transform, false);
        var tilter = tilt.AddComponent<GraphicHandler_TiltTowardsCamera>();
        // Facing right gives the rotationRight yaw of 20; after facing left, the -20 of
        // rotationLeft reads as 340 because eulerAngles are kept in 0 to 360.
        SceneLoader.Set(tilter, "rotationRight", new Vector3(0, 20, 0));
        SceneLoader.Set(tilter, "rotationLeft", new Vector3(0, -20, 0));
        SceneLoader.Set(tilter, "periodicQuatChange", false);
        tilt.SetActive(true);
        EngineLoop.Run(2);
        Assert.Equal(20f, tilt.transform.localEulerAngles.y, 1);
        w.player.SetFacingDirectionInstant(-1);
        EngineLoop.Run(2);
        Assert.Equal(340f, tilt.transform.localEulerAngles.y, 1);
    }

    [Fact]
    public void A15_HairTrail()
    {
        EngineLoop.Reset();
        var w = World();
        var hair = new GameObject("Hair");
        hair.SetActive(false);
        hair.transform.SetParent(w.player.getGraphicHandler.transform, false);
        hair.AddComponent<LineRenderer>();
        for (int i = 0; i < 3; i++) new GameObject("Point " + i).transform.SetParent(hair.transform, false);
        // The three children sit at local x 0, -0.3 and -0.6, so the line's first and last points
        // start 0.6 apart.
        foreach (Transform point in hair.transform) point.localPosition = new Vector3(-0.3f * point.GetSiblingIndex(), 0, 0);
        var trail = hair.AddComponent<Effect_HairTrailHandler>();
        SceneLoader.Set(trail, "moveChildTransforms", true);
        SceneLoader.Set(trail, "noiseFactor", Vector3.zero);
        hair.SetActive(true);
        EngineLoop.Run(2);
        var line = hair.GetComponent<LineRenderer>();
        var rest = line.GetPosition(2);
        var offset = rest - hair.transform.position;
        Assert.Equal(0.6f, Vector3.Distance(rest, line.GetPosition(0)), 1);

        // When the player steps 1 unit right, the tail point lags: in one frame it moves right by
        // at most 0.8, and with moveChildTransforms the third child sits on it within 0.001.
        w.player.transform.position += Vector3.right;
        EngineLoop.Step();
        Assert.InRange(line.GetPosition(2).x - rest.x, 0f, 0.8f);
        Assert.True(Vector3.Distance(line.GetPosition(2), hair.transform.GetChild(2).position) < 1e-3f);
        // After 600 frames, the tail has settled back to its rest offset from the hair, within
        // 0.02.
        EngineLoop.Run(600);
        Assert.True(Vector3.Distance(offset, line.GetPosition(2) - hair.transform.position) < 0.02f);
    }

    [Fact]
    public void A17_FollowAndFloatHelpers()
    {
        EngineLoop.Reset();
        World();
        var effects = EffectHandler.instance;
        var target = new GameObject("Target").transform;
        var follower = new GameObject("Follower").AddComponent<Gameplay_FollowTarget>();
        follower.transform.position = new Vector3(0, 0, -7);
        follower.target = target;
        // With followZ false, the follower copies the target's x and y (3, 4) but keeps its own z
        // of -7.
        follower.followZ = false;
        target.position = new Vector3(3, 4, 5);
        EngineLoop.Step();
        Assert.Equal(new Vector3(3, 4, -7), follower.transform.position);

        var owner = new GameObject("Owner");
        var item = new GameObject("Flying Item", typeof(Effect_FlyingFollowingItems));
        item.transform.position = new Vector3(1, 0, 0);
        item.transform.SetParent(owner.transform);
        item.GetComponent<Effect_FlyingFollowingItems>().minimumVelocity = 0f;
        var lantern = new GameObject("Lantern").transform;
        lantern.SetParent(owner.transform);
        lantern.localPosition = new Vector3(0, 2, 0);
        owner.SetActive(false);
        // After one frame, both the item and the lantern sit under the EffectHandler. Over 240
        // frames the item flies back to within 0.5 of its owner, while the lantern keeps its (0,
        // 2, 0) offset exactly, giving (-1, 2, 0).
        var unparent = owner.AddComponent<CharacterGraphicHandler_UnparentObjects>();
        SceneLoader.Set(unparent, "unparentedTransforms", new[] { lantern });
        owner.SetActive(true);
        EngineLoop.Step();
        Assert.Same(effects.transform, item.transform.parent);
        Assert.Same(effects.transform, lantern.parent);
        owner.transform.position = new Vector3(-1, 0, 0);
        EngineLoop.Run(240);
        Assert.InRange(Vector3.Distance(item.transform.position, owner.transform.position), 0f, 0.5f);
        Assert.Equal(new Vector3(-1, 2, 0), lantern.position);
        // Destroying the owner also destroys the unparented lantern; the == null check relies on
        // Unity's comparison for destroyed objects.
        Object.Destroy(owner);
        EngineLoop.Step();
        Assert.True(lantern == null);

        // Within 180 frames the rock moves under a carrier named Floating Rigidbodies Carrier with
        // gravity off, and a probe named after it stays within 1 unit. Destroying the probe
        // destroys the rock within two frames.
        var floating = new GameObject("Floating Rock", typeof(Effect_FloatingRigidbody));
        floating.transform.position = new Vector3(6, 4, 0);
        EngineLoop.Run(180);
        Assert.Equal("Floating Rigidbodies Carrier", floating.transform.parent.name);
        Assert.False(floating.GetComponent<Rigidbody>().useGravity);
        var probe = GameObject.Find("Floating Rock Probe");
        Assert.InRange(Vector3.Distance(probe.transform.position, floating.transform.position), 0.001f, 1f);
        Object.Destroy(probe);
        EngineLoop.Run(2);
        Assert.True(floating == null);
    }

    [Fact]
    public void A19_VfxSpawnHelpers()
    {
        EngineLoop.Reset();
        var go = new GameObject("Slash Trail");
        go.SetActive(false);
        // Adding Effect_AutoClearTrail also leaves a TrailRenderer on the object.
        go.AddComponent<Effect_AutoClearTrail>();
        var trail = go.GetComponent<TrailRenderer>();
        trail.SetPositions(new[] { Vector3.zero, Vector3.one });
        // On activation the trail is switched off. It stays off for at least 20 frames, and by
        // frame 35 it is back on with its two positions cleared.
        go.SetActive(true);
        Assert.False(trail.enabled);
        EngineLoop.Run(20);
        Assert.False(trail.enabled);
        EngineLoop.Run(15);
        Assert.True(trail.enabled);
        Assert.Equal(0, trail.positionCount);

        World();
        var impact = EngineLoop.CreatePrefab("Impact");
        var crack = new GameObject("Ground Crack");
        var burst = new GameObject("Air Burst");
        crack.transform.SetParent(impact.transform);
        burst.transform.SetParent(impact.transform);
        burst.SetActive(false);
        // Only the Ground Crack child carries the condition, and enableOnDestroy points at its Air
        // Burst sibling.
        var condition = crack.AddComponent<Gameplay_EffectCondition>();
        SceneLoader.Set(condition, "requiresGround", true);
        SceneLoader.Set(condition, "enableOnDestroy", burst.transform);
        // In the world World() builds, the copy at y 1 counts as grounded: it keeps its crack and
        // the burst stays off. The copy at y 2 loses the crack and has its burst switched on.
        var onGround = Object.Instantiate(impact, new Vector3(10, 1, 0), Quaternion.identity);
        var inAir = Object.Instantiate(impact, new Vector3(10, 2, 0), Quaternion.identity);
        EngineLoop.Step();
        Assert.NotNull(onGround.transform.Find("Ground Crack"));
        Assert.False(onGround.transform.Find("Air Burst").gameObject.activeSelf);
        Assert.Null(inAir.transform.Find("Ground Crack"));
        Assert.True(inAir.transform.Find("Air Burst").gameObject.activeSelf);
    }

    [Fact]
    public void A20_CorpseDissolveAndDebris()
    {
        EngineLoop.Reset();
        World();
        var effects = EffectHandler.instance;
        var dissolveClip = K_AudioEffects.Clip("Dissolve");
        // The dissolve sound goes into the global sound parameters, so its clip can later be found
        // among the EffectHandler's audio sources.
        SceneLoader.Set(GlobalParameters.instance.getSoundParameters, "materialDissolve", K_AudioEffects.Sound(dissolveClip));
        var material = new Material(Shader.Find("Dissolve"));
        material.SetFloat("_DissolveAmount", 1f);
        var corpse = new GameObject("Corpse");
        corpse.SetActive(false);
        var parts = new[] { new GameObject("Torso", typeof(MeshRenderer)), new GameObject("Head", typeof(MeshRenderer)) };
        foreach (var part in parts) { part.transform.SetParent(corpse.transform); part.GetComponent<Renderer>().sharedMaterial = material; }
        var dissolver = corpse.AddComponent<Effect_DissolvingChildrenHandler>();
        SceneLoader.Set(dissolver, "partExample", parts[0].GetComponent<Renderer>());
        SceneLoader.Set(dissolver, "rendererGameObjects", parts.ToList());
        corpse.SetActive(true);
        EngineLoop.Step();

        // StartDissolving gives the parts a new material, so the shared one keeps _DissolveAmount
        // 1 throughout.
        dissolver.StartDissolving();
        var dissolving = parts[1].GetComponent<Renderer>().sharedMaterial;
        Assert.NotSame(material, dissolving);
        // _DissolveAmount is still 1 at frame 470 and below 0.9 at frame 750, with the clip
        // playing. By frame 930 the parts and the copied material are destroyed.
        EngineLoop.Run(470);
        Assert.Equal(1f, dissolving.GetFloat("_DissolveAmount"));
        EngineLoop.Run(280);
        Assert.InRange(dissolving.GetFloat("_DissolveAmount"), 0f, 0.9f);
        Assert.Contains(effects.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.clip == dissolveClip);
        EngineLoop.Run(180);
        Assert.True(parts[0] == null && parts[1] == null && dissolving == null);
        Assert.Equal(1f, material.GetFloat("_DissolveAmount"));

        var debris = new GameObject("Debris", typeof(Rigidbody), typeof(BoxCollider));
        debris.SetActive(false);
        debris.AddComponent<Effect_DetachablePartHandler>();
        debris.SetActive(true);
        // Before Detach, the debris is kinematic with its collider off. Detach moves it under the
        // EffectHandler and makes it dynamic; it moves within 10 frames and is destroyed by frame
        // 310.
        Assert.True(debris.GetComponent<Rigidbody>().isKinematic);
        Assert.False(debris.GetComponent<Collider>().enabled);
        debris.GetComponent<Effect_DetachablePartHandler>().Detach(1);
        Assert.Same(effects.transform, debris.transform.parent);
        Assert.False(debris.GetComponent<Rigidbody>().isKinematic);
        EngineLoop.Run(10);
        Assert.NotEqual(Vector3.zero, debris.transform.position);
        EngineLoop.Run(300);
        Assert.True(debris == null);

        var chunk = new GameObject("Chunk", typeof(Effect_ApplyForceToRigidbody));
        // After one frame with force (1, 2, 0), the velocity's x may vary within -1 to 1, z must
        // be 0, and the velocity must be non-zero.
        SceneLoader.Set(chunk.GetComponent<Effect_ApplyForceToRigidbody>(), "force", new Vector3(1, 2, 0));
        EngineLoop.Step();
        var velocity = chunk.GetComponent<Rigidbody>().velocity;
        Assert.InRange(velocity.x, -1f, 1f);
        Assert.Equal(0f, velocity.z);
        Assert.NotEqual(Vector3.zero, velocity);
    }
    [Fact]
    public void A10_LightFading()
    {
        EngineLoop.Reset();
        var w = World();
        var cam = Camera.main.transform.position;
        // Lamp makes a light at a point, optionally with an extra script.
        Light Lamp(Vector3 at, System.Type type = null)
        {
            var go = new GameObject("Lamp", typeof(Light));
            go.transform.position = at;
            if (type != null) go.AddComponent(type);
            return go.GetComponent<Light>();
        }
        // The three lamps lie on z = 0: at the camera's x and y, about 2.887 above it (10 × tan
        // 30° / 2), and 40 units to the side. Their ranges come out as 10 and 7.5, and the far one
        // is disabled.
        var centre = Lamp(new Vector3(cam.x, cam.y, 0), typeof(DisableDistantLight));
        var near = Lamp(new Vector3(cam.x, cam.y + 10f * Mathf.Tan(30f * Mathf.Deg2Rad) / 2f, 0), typeof(DisableDistantLight));
        var far = Lamp(new Vector3(cam.x + 40, cam.y, 0), typeof(DisableDistantLight));
        EngineLoop.Step();
        Assert.Equal(10f, centre.range, 3);
        Assert.Equal(7.5f, near.range, 3);
        Assert.False(far.enabled);

        var fading = Lamp(Vector3.zero);
        // The volume starts 1 unit right of the camera's x. The light is off at once, reaches 0.5
        // (a quarter of the original 2) after three frames, 1.5 after the player moves 2 right,
        // and the full 2 after 8 more.
        var gradual = Volume<Volume_GradualLightFade>(new Vector3(cam.x + 1, cam.y, 0), ("affectedLights", new[] { fading }), ("originalIntensity", new[] { 2f }));
        Assert.False(fading.enabled);
        EngineLoop.Run(3);
        Assert.True(fading.enabled);
        Assert.Equal(0.5f, fading.intensity, 2);
        w.player.transform.position += new Vector3(2, 0, 0);
        EngineLoop.Run(120);
        Assert.Equal(1.5f, fading.intensity, 1);
        w.player.transform.position += new Vector3(8, 0, 0);
        EngineLoop.Run(120);
        Assert.Equal(2f, fading.intensity);

        var hidden = Lamp(Vector3.zero);
        var controller = new GameObject("Light Fade Volume", typeof(BoxCollider), typeof(Volume_LightFadeController)).GetComponent<Volume_LightFadeController>();
        controller.transform.position = Far;
        controller.affectedTargets.Add(hidden);
        // After one frame with the volume away from the player, the target is deactivated;
        // entering turns it back on at intensity 0.
        EngineLoop.Step();
        Assert.False(hidden.gameObject.activeSelf);
        Enter(controller);
        Assert.True(hidden.gameObject.activeSelf);
        Assert.Equal(0f, hidden.intensity);
    }

    [Fact]
    public void A11_CameraProximityVolumedEffects()
    {
        EngineLoop.Reset();
        World();
        var handler = VolumedMechanicHandler.instance;
        var cam = (Vector2)Camera.main.transform.position;
        var glass = new GameObject("Glass", typeof(MeshRenderer)).GetComponent<Renderer>();
        glass.sharedMaterial = new Material(Shader.Find("Transparent")) { color = new Color(1, 1, 1, 0.5f) };
        var lamp = new GameObject("Lamp", typeof(Light)).GetComponent<Light>();
        lamp.intensity = 2f;
        var clip = K_AudioEffects.Clip("Wind");
        // Effect places a volumed effect at the camera point shifted dx along x, at 2 × 2 scale,
        // and sets its fields before activation.
        T Effect<T>(float dx, params (string field, object value)[] fields) where T : Effect_Volumed_Base
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = cam + new Vector2(dx, 0);
            go.transform.localScale = new Vector3(2, 2, 1);
            var effect = go.AddComponent<T>();
            foreach (var (field, value) in fields) SceneLoader.Set(effect, field, value);
            go.SetActive(true);
            return effect;
        }
        var fadeA = Effect<Effect_Volumed_Fade>(2.5f, ("targetRenderers", new[] { glass }));
        Effect<Effect_Volumed_Fade>(2.2f, ("targetRenderers", new[] { glass }));
        Effect<Effect_Volumed_Light>(2.5f, ("targetLights", new[] { lamp }));
        Effect<Effect_Volumed_Sound>(2.5f, ("soundClip", clip), ("volume", 1f));
        // For the fade at dx 2.5, the influence is 1 at its own centre, 0.5 at the camera point
        // and 0 at 2.5 left of the camera.
        Assert.Equal(0.5f, fadeA.GetInfluenceOverPoint(cam), 3);
        Assert.Equal(1f, fadeA.GetInfluenceOverPoint(cam + new Vector2(2.5f, 0)));
        Assert.Equal(0f, fadeA.GetInfluenceOverPoint(cam + new Vector2(-2.5f, 0)));
        // The target lamp is already off before any frame runs.
        Assert.False(lamp.enabled);

        EngineLoop.Run(3);
        // After three frames, the glass alpha has gone from 0.5 to 0.4 under two overlapping
        // fades. The lamp at the same 2.5 offset drops from 2 to 1, and the sound plays at 0.5 of
        // its volume 1 on a source under the VolumedMechanicHandler.
        Assert.Equal(0.4f, glass.material.color.a, 3);
        Assert.True(lamp.enabled);
        Assert.Equal(1f, lamp.intensity, 3);
        var ambient = handler.GetComponentInChildren<AudioSource>();
        Assert.Same(clip, ambient.clip);
        Assert.True(ambient.isPlaying);
        Assert.Equal(0.5f, ambient.volume, 3);
    }

    [Fact]
    public void A12_ObjectFading()
    {
        EngineLoop.Reset();
        var w = World();
        var cam = Camera.main.transform.position;
        GameObject Sign(string name, Material material)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go;
        }
        var sign = Sign("Foreground Sign", new Material(Shader.Find("Transparent")) { color = Color.white });
        // The offsets (3, 4) and (12, 16) from the camera are 5 and 20 long in the plane. With
        // fadeStartDistance 15 and fadeEndDistance 10, the sign is opaque at the first offset and
        // transparent at the second.
        sign.transform.position = new Vector3(cam.x + 3, cam.y + 4, 0);
        var byDistance = sign.AddComponent<Effect_FadingByDistance>();
        SceneLoader.Set(byDistance, "fadeStartDistance", 15f);
        SceneLoader.Set(byDistance, "fadeEndDistance", 10f);
        sign.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(1f, sign.GetComponent<Renderer>().material.color.a);
        sign.transform.position = new Vector3(cam.x + 12, cam.y + 16, 0);
        EngineLoop.Step();
        Assert.Equal(0f, sign.GetComponent<Renderer>().material.color.a);

        var dissolve = new Material(Shader.Find("Dissolve"));
        dissolve.SetFloat("_DissolveAmount", 1f);
        var pillar = Sign("Pillar", dissolve);
        pillar.SetActive(true);
        // Entering sets the pillar's _DissolveAmount to 0, moves it to the layer Default (Ignore
        // SP) and deactivates it. Leaving reactivates it, and within 30 frames it is back to 1 on
        // layer 0.
        var volume = Volume<Volume_ObjectFading>(Far, ("fadedObjects", new[] { pillar.transform }));
        Enter(volume);
        var material = pillar.GetComponent<Renderer>().material;
        Assert.Equal(0f, material.GetFloat("_DissolveAmount"));
        Assert.Equal(LayerMask.NameToLayer("Default (Ignore SP)"), pillar.layer);
        Assert.False(pillar.activeSelf);
        Enter(volume, false);
        Assert.True(pillar.activeSelf);
        EngineLoop.Run(30);
        Assert.Equal(1f, material.GetFloat("_DissolveAmount"));
        Assert.Equal(0, pillar.layer);

        // The wall gets its own copy of the material so it does not share the pillar's.
        var wall = Sign("Wall", new Material(dissolve));
        wall.SetActive(true);
        var once = Volume<Volume_ObjectFading>(Far, ("fadedObjects", new[] { wall.transform }));
        // With a Syncer on the volume, one pass in and out leaves both the wall and the volume
        // inactive and records the flag Is Permanently Disabled as 1.
        var syncer = once.gameObject.AddComponent<Syncer>();
        EngineLoop.Step();
        Enter(once);
        Enter(once, false);
        Assert.False(wall.activeSelf);
        Assert.False(once.gameObject.activeSelf);
        Assert.Equal(1, syncer.GetFlagValue("Is Permanently Disabled"));
    }

    [Fact]
    public void A13_SmokeScreen()
    {
        EngineLoop.Reset();
        World();
        var smoke = new GameObject("Smoke Screen", typeof(BoxCollider), typeof(Prototype_Script_SmokeScreen));
        smoke.GetComponent<BoxCollider>().isTrigger = true;
        smoke.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
        smoke.transform.position = Far;
        var puff = new GameObject("Puff", typeof(MeshRenderer));
        puff.transform.SetParent(smoke.transform);
        puff.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Smoke")) { color = Color.white };
        EngineLoop.Step();
        var material = puff.GetComponent<Renderer>().material;

        // Enter accepts the transform because it only needs a Component. The alpha is about 0.5
        // after 30 frames inside, 0 after 90, and 1 again 73 frames after leaving.
        Enter(smoke.transform);
        EngineLoop.Run(27);
        Assert.Equal(0.5f, material.color.a, 1);
        EngineLoop.Run(60);
        Assert.Equal(0f, material.color.a);
        Enter(smoke.transform, false);
        EngineLoop.Run(70);
        Assert.Equal(1f, material.color.a);
    }

    [Fact]
    public void A14_LowHpDamageFlash()
    {
        EngineLoop.Reset();
        var w = World();
        var go = new GameObject("Status Flashes");
        go.SetActive(false);
        var flash = new GameObject("Screen Flash", typeof(Animator)).GetComponent<Animator>();
        SceneLoader.Set(go.AddComponent<GUI_StatusFlashesHandler>(), "screenFlash_damageTaken", flash);
        go.SetActive(true);
        EngineLoop.Step();
        var data = w.player.getCharacterData;
        float max = data.maximumHitPoints;
        // Hit resets the flash to Idle, deals the given share of maximum hit points, and returns
        // the number of new shake instances, followed by Weak or Strong if the flash left Idle.
        string Hit(float part)
        {
            int shakes = CameraShaker.Instance.ShakeInstances.Count;
            flash.Play("Idle");
            w.player.getCombatHandler.TakeDamage(max * part);
            return (CameraShaker.Instance.ShakeInstances.Count - shakes) + (flash.GetCurrentAnimatorStateInfo(0).IsName("Idle") ? "" : flash.GetCurrentAnimatorStateInfo(0).IsName("Weak") ? " Weak" : " Strong");
        }
        // If health starts full, it goes 100% → 70% → 55% → 50% → 20%. Only the second and last
        // hits shake and flash: Weak at 55% and Strong at 20%.
        Assert.Equal("0", Hit(0.3f));
        Assert.Equal("1 Weak", Hit(0.15f));
        Assert.Equal("0", Hit(0.05f));
        Assert.Equal("1 Strong", Hit(0.3f));
    }

    [Fact]
    public void A18_TrackingEyes()
    {
        EngineLoop.Reset();
        var w = World();
        var player = w.player.transform.position;
        Transform Eye(Vector3 at, System.Type type)
        {
            var eye = new GameObject("Eye");
            eye.SetActive(false);
            eye.transform.position = at;
            var c = eye.AddComponent(type);
            // The curve-based eye gets an Animator in its anim field before activation.
            if (c is Animation_CurveBasedEye) SceneLoader.Set(c, "anim", eye.AddComponent<Animator>());
            eye.SetActive(true);
            return eye.transform;
        }
        var near = Eye(player + new Vector3(2, 2, 0), typeof(Env_RockyEye));
        var far = Eye(player + new Vector3(60, 0, 0), typeof(Env_RockyEye));
        var curved = Eye(player + new Vector3(1, 1, 0), typeof(Animation_CurveBasedEye));
        EngineLoop.Run(120);
        // After 120 frames, the near eye at (2, 2) from the player points back toward it, with
        // negative x and y in its forward. The eye 60 units away faces mostly along +z yet has
        // turned, while the curve-based eye keeps its identity rotation.
        Assert.True(near.forward.x < 0f && near.forward.y < 0f);
        Assert.True(far.forward.z > 0.2f);
        Assert.NotEqual(Quaternion.identity, far.rotation);
        Assert.Equal(Quaternion.identity, curved.rotation);
    }
}
