using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.Water;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class A_WaterRendering
{
    static Camera NewCamera(string name = "Main Camera")
    {
        var go = new GameObject(name);
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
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

        Assert.Equal(10f, projector.Radius, 3);
        var buffer = cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha).Single();
        Assert.Equal("##AGClassicShadowProjector", buffer.name);
        var draw = buffer.commands.Single(c => c.op == "DrawMesh");
        var matrix = (Matrix4x4)draw.args[1];
        Assert.Equal(new Vector3(1, 2, 3), matrix.MultiplyPoint(Vector3.zero));
        Assert.Equal(20f, matrix.MultiplyVector(Vector3.right).x, 3);
        Assert.Equal(new Vector4(0.01f, 10f, 0, 0), (Vector4)buffer.commands.Single(c => c.op == "SetGlobalVector").args[1]);

        EngineLoop.Step();
        Assert.Single(cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha));
        Object.DestroyImmediate(projector.gameObject);
        EngineLoop.Step();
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
        float Global(string name) => (float)buffer.commands.Single(c => c.op == "SetGlobalFloat" && (int)c.args[0] == Shader.PropertyToID(name)).args[1];
        Assert.Equal(0.102f, Global("_nfStart01"), 4);
        Assert.Equal(0.15f, Global("_nfEnd01"), 4);
        Assert.Equal(0.5f, Global("_Intensity"), 4);
        var draws = buffer.commands.Where(c => c.op == "DrawMesh").ToList();
        Assert.Equal(2, draws.Count);
        Assert.Same(excludedMesh.sharedMesh, draws[0].args[0]);
        var darkeningMaterial = (Material)draws[1].args[2];
        Assert.True(darkeningMaterial.IsKeywordEnabled("LIGHT_POW"));

        go.SetActive(false);
        Assert.Empty(cam.GetCommandBuffers(CameraEvent.BeforeForwardAlpha));
    }

    [Fact]
    public void A3_ShaderParameterAnimators()
    {
        EngineLoop.Reset();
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
        Assert.Equal(45f, swirlGo.transform.localEulerAngles.z, 0);
        float first = swirlMaterial.GetFloat("_Cutoff");
        EngineLoop.Run(20);
        Assert.InRange(swirlMaterial.GetFloat("_Cutoff"), 0.2f, 1f);
        Assert.NotEqual(first, swirlMaterial.GetFloat("_Cutoff"));
        Assert.Equal((0.5f + 0.25f) * 2f, glowGo.GetComponent<Renderer>().material.GetFloat("_xAdd"), 3);
    }

    [Fact]
    public void A4_WaterDisplacementKeywords()
    {
        EngineLoop.Reset();
        var water = new GameObject("Water");
        var displace = water.AddComponent<GerstnerDisplace>();
        Assert.NotNull(water.GetComponent<WaterBase>());
        Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
        Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
        displace.enabled = false;
        Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
        Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
    }
}
