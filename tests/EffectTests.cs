/*
 * Runs each shading effect component in a fresh scene and checks what it writes to renderers,
 * materials, shader globals, transforms and light probes. The constructor resets the engine host
 * and adds a camera tagged as the main camera. Cube builds a renderer with one-unit bounds. Frames
 * steps the host with a fixed delta, so the effects' time-based changes come out as exact numbers.
 * Tests set an effect's fields after adding it and before the first frame.
 */
using System.Collections.Generic;
using Game.Shading.Runtime;
using MMT;
using UnityEngine;
using Xunit;

/// <summary>
/// Each effect in a new scene with a main camera at the origin looking along +Z.
/// </summary>
public class EffectTests
{
    /// <summary>
    /// Kept so tests can move or turn the view, which the culling, fog, streak and distortion
    /// effects react to.
    /// </summary>
    readonly Camera camera;

    public EffectTests()
    {
        // Clears what the previous test left, so each test starts from an empty scene.
        EngineHost.Clear();
        GameObject go = new GameObject("Main Camera");
        // The tag lets effects find this camera as the main camera.
        go.tag = "MainCamera";
        camera = go.AddComponent<Camera>();
    }

    static GameObject Cube(Vector3 position)
    {
        GameObject go = new GameObject("Cube");
        go.transform.position = position;
        Mesh mesh = new Mesh();
        // Two opposite corners are enough to give bounds of one unit on every axis, centred on the
        // object.
        mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f) };
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material("Cube");
        return go;
    }

    /// <summary>
    /// Elapsed time is count times deltaTime.
    /// </summary>
    static void Frames(int count, float deltaTime)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Frame(deltaTime);
        }
    }

    [Fact]
    public void GrowingBranchGrowsToFullyVisible()
    {
        GameObject go = Cube(new Vector3(0, 0, 10));
        go.AddComponent<GrowingBranch>().m_growSpeed = 0.5f;
        // Half a second at speed 0.5 is a quarter of the growth: alpha reduction 1 - 0.25 = 0.75
        // and range scale 1 / 0.25 = 4.
        Frames(1, 0.5f);
        Assert.Equal(0.75f, go.renderer.material.GetFloat("_AlphaReduce"), 4);
        Assert.Equal(4f, go.renderer.material.GetFloat("_RangeScale"), 4);
        // Five frames would reach 1.25, so the exact 0 and 1 show that growth stops at full.
        Frames(4, 0.5f);
        Assert.Equal(0f, go.renderer.material.GetFloat("_AlphaReduce"));
        Assert.Equal(1f, go.renderer.material.GetFloat("_RangeScale"));
    }

    [Fact]
    public void InvisibleHideHidesOutOfViewAndShowsInView()
    {
        GameObject go = Cube(new Vector3(0, 0, 10));
        go.AddComponent<InvisibleHide>();
        go.transform.position = new Vector3(0, 0, -10);
        // Moved behind the camera before the first frame; a 0.3 s frame is enough for the renderer
        // to be hidden.
        Frames(1, 0.3f);
        Assert.False(go.renderer.enabled);
        go.transform.position = new Vector3(0, 0, 10);
        // A single 0.1 s frame back in view does not show it again, but the following 0.3 s frame
        // does.
        Frames(1, 0.1f);
        Assert.False(go.renderer.enabled);
        Frames(1, 0.3f);
        Assert.True(go.renderer.enabled);
    }

    [Fact]
    public void LogoFlashSweepsUntilItsLimitIsUsed()
    {
        GameObject go = Cube(new Vector3(0, 0, 10));
        LogoFlash flash = go.AddComponent<LogoFlash>();
        flash._StartOffset = 2;
        flash._IsLimit = true;
        flash._LimitCount = 1;
        // One 0.5 s frame moves the offset from the start value 2 to 2.25.
        Frames(1, 0.5f);
        Assert.Equal(2.25f, go.renderer.sharedMaterial.GetFloat("_Offset"));
        // By the time the sweep has run its course, its one allowed pass is used up.
        Frames(4, 0.5f);
        Assert.Equal(0, flash._LimitCount);
        // With the limit spent, the offset rests at its start value.
        Frames(3, 0.5f);
        Assert.Equal(2f, go.renderer.sharedMaterial.GetFloat("_Offset"));
    }

    [Fact]
    public void FrustumCullingCullsTheParentOutOfTheFrustum()
    {
        GameObject go = Cube(new Vector3(0, 0, 10));
        go.AddComponent<FrustumCullingProxy>();
        // The proxy is created as a child named after the parent with an _FCProxy suffix, and its
        // bounds match the parent's.
        Frames(2, 0.1f);
        Transform proxy = go.transform.FindChild("Cube_FCProxy");
        FrustumCulling culling = proxy.GetComponent<FrustumCulling>();
        Assert.Equal(go.renderer.bounds.size, proxy.gameObject.renderer.bounds.size);
        Assert.True(go.renderer.enabled);

        // Facing away, the parent leaves the frustum, and both its renderer and the proxy's
        // culling component are turned off.
        camera.transform.forward = new Vector3(0, 0, -1);
        Frames(1, 0.1f);
        Assert.False(go.renderer.enabled);
        Assert.False(culling.enabled);

        // Turning back toward the cube turns both on again within two frames.
        camera.transform.forward = new Vector3(0.1f, 0, 1);
        Frames(2, 0.1f);
        Assert.True(culling.enabled);
        Assert.True(go.renderer.enabled);
    }

    [Fact]
    public void CharacterMaterialControllerSetsTheKeywordOnItsOwnMaterialOnce()
    {
        GameObject go = Cube(new Vector3(0, 0, 10));
        // Taken before renderer.material is read, so it still refers to the material the cube was
        // built with.
        Material shared = go.renderer.sharedMaterial;
        CharacterMaterialController controller = go.AddComponent<CharacterMaterialController>();
        controller._EmissiveFlow = true;
        Frames(1, 0.1f);
        Assert.True(go.renderer.material.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
        Assert.False(shared.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
        // Clearing the flag after the first frame leaves the keyword on, so it is applied only
        // once.
        controller._EmissiveFlow = false;
        Frames(1, 0.1f);
        Assert.True(go.renderer.material.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
    }

    [Fact]
    public void FarFogPlaneSetsFogAndFollowsTheCamera()
    {
        GameObject go = Cube(Vector3.zero);
        FarFogPlane fog = go.AddComponent<FarFogPlane>();
        camera.transform.position = new Vector3(5, 0, 0);
        // A single frame sets the fog globals and the shadow flag, and moves the plane in front of
        // the camera.
        Frames(1, 0.1f);
        Assert.False(go.renderer.castShadows);
        Assert.Equal(1f / 40, Shader.GetGlobalFloat("g_fogRange"), 5);
        Assert.Equal(0.08f, Shader.GetGlobalFloat("g_fogTransition"), 5);
        // Twenty units ahead of the camera at (5, 0, 0), which looks along +Z.
        Assert.Equal(new Vector3(5, 0, 20), go.transform.position);
        // The matrix given to the material must undo the camera's view-projection: a point sent
        // through both comes back within 0.001.
        Matrix4x4 vpInverse = go.renderer.sharedMaterial.GetMatrix("_vpInverse");
        Matrix4x4 vp = camera.projectionMatrix * camera.worldToCameraMatrix;
        Vector3 point = new Vector3(1, 2, 30);
        Assert.True((vpInverse.MultiplyPoint(vp.MultiplyPoint(point)) - point).magnitude < 1e-3f);

        fog.fogEnable = false;
        // ResetFog applies the disabled state at once, without a frame: fog range 0 and the plane
        // hidden.
        fog.ResetFog();
        Assert.Equal(0f, Shader.GetGlobalFloat("g_fogRange"));
        Assert.False(go.renderer.enabled);
    }

    [Fact]
    public void MeshExplosionDistortionFollowsItsCurvesAndHoldsTheCameraPass()
    {
        camera.enabled = false;
        MeshExplosionDistortion early = Cube(new Vector3(0, 0, 10)).AddComponent<MeshExplosionDistortion>();
        camera.enabled = true;
        GameObject go = Cube(new Vector3(0, 0, 10));
        MeshExplosionDistortion effect = go.AddComponent<MeshExplosionDistortion>();
        effect.Distortion = true;
        effect.DistortionStrength = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 8));
        effect.DistortionAlpha = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        MeshExplosionDistortion other = Cube(new Vector3(0, 0, 10)).AddComponent<MeshExplosionDistortion>();
        // Adding the effects puts a distortion pass on the camera, which is enabled before any
        // frame.
        DistortionRenderPass pass = camera.GetComponent<DistortionRenderPass>();
        Assert.True(pass.enabled);

        // Strength and base-colour alpha follow the two curves as time adds up over the frames.
        Frames(1, 0.25f);
        Assert.Equal(2000f, go.renderer.material.GetFloat("_strength"));
        Assert.Equal(0.25f, go.renderer.material.GetColor("_baseColor").a);
        Frames(1, 0.5f);
        Assert.Equal(5000f, go.renderer.material.GetFloat("_strength"));

        // The pass stays on while any effect it counts is still enabled.
        other.enabled = false;
        Assert.True(pass.enabled);
        // Enabled before there was a main camera to hold the pass for.
        early.enabled = false;
        Assert.True(pass.enabled);
        // Disabling the last counted effect turns the pass off.
        effect.enabled = false;
        Assert.False(pass.enabled);
    }

    [Fact]
    public void ParticleZOffsetSetsTheShaderOffsetOrShiftsInCameraSpace()
    {
        GameObject particles = new GameObject("Particles");
        GameObject system = Cube(new Vector3(0, 0, 10));
        system.AddComponent<ParticleSystem>();
        system.transform.parent = particles.transform;
        // In shader mode, the component writes ZOffset into the material of the particle system
        // under it instead of moving anything.
        ParticleZOffset shaderOffset = particles.AddComponent<ParticleZOffset>();
        shaderOffset.UseShaderZOffset = true;
        shaderOffset.ZOffset = 3;
        Frames(1, 0.1f);
        Assert.Equal(3f, system.renderer.material.GetFloat("_ZOffset"));

        GameObject still = new GameObject("Still");
        still.transform.position = new Vector3(0, 0, 10);
        still.AddComponent<ParticleZOffset>().ZOffset = 2;
        GameObject moving = new GameObject("Moving");
        moving.transform.position = new Vector3(0, 0, 10);
        ParticleZOffset dynamic = moving.AddComponent<ParticleZOffset>();
        dynamic.ZOffset = 2;
        dynamic.Dynamic = true;
        // Both move 2 units toward the camera. After two frames z is still 8, so the offset is not
        // added again each frame.
        Frames(2, 0.1f);
        Assert.Equal(new Vector3(0, 0, 8), still.transform.position);
        Assert.Equal(new Vector3(0, 0, 8), moving.transform.position);
        // After the dynamic one is moved sideways, the next frame keeps its new x and leaves z at
        // 8.
        moving.transform.position += new Vector3(1, 0, 0);
        Frames(1, 0.1f);
        Assert.Equal(new Vector3(1, 0, 8), moving.transform.position);
    }

    [Fact]
    public void LightStreakEyeDependentScalesWithTheReflectedLight()
    {
        GameObject surface = new GameObject("Surface");
        GameObject streak = new GameObject("Streak");
        streak.transform.parent = surface.transform;
        streak.transform.localScale = new Vector3(2, 2, 2);
        LightStreakEyeDependent effect = streak.AddComponent<LightStreakEyeDependent>();
        // The light points straight down, so off the flat parent surface it reflects straight up.
        effect.lightDirY = -1;
        camera.transform.position = new Vector3(0, 10, 0);
        Frames(1, 0.1f);
        // With the camera on the reflected ray, the streak keeps its full scale and faces up.
        Assert.Equal(new Vector3(2, 2, 2), streak.transform.localScale);
        Assert.Equal(Vector3.up, streak.transform.forward);

        camera.transform.position = new Vector3(10, 10, 0);
        Frames(1, 0.1f);
        // At 45 degrees off the reflected ray, the scale shrinks to about 0.354 of full.
        Assert.Equal(2 * 0.35355f, streak.transform.localScale.x, 3);
        camera.transform.position = new Vector3(10, 1, 0);
        Frames(1, 0.1f);
        // Near the horizon, the streak is scaled to nothing.
        Assert.Equal(Vector3.zero, streak.transform.localScale);
    }

    [Fact]
    public void LightStreakOcclusionFadesOutBehindAnOccluderAndBackIn()
    {
        GameObject streak = Cube(new Vector3(0, 0, 10));
        streak.AddComponent<LightStreakOcclusion>();
        GameObject occluder = new GameObject("Occluder");
        // Only colliders on this layer block the streak; this occluder sits between the camera and
        // the cube.
        occluder.layer = LayerMask.NameToLayer("LightStreakOccluder");
        occluder.transform.position = new Vector3(0, 0, 5);
        Collider wall = occluder.AddComponent<Collider>();
        // Half a second behind the occluder halves the scale, and one more quarter second brings
        // it to zero.
        Frames(2, 0.25f);
        Assert.Equal(0.5f, streak.transform.localScale.x, 4);
        Frames(1, 0.25f);
        Assert.Equal(0f, streak.transform.localScale.x);

        // With the collider off, the streak fades back to full within three frames.
        wall.enabled = false;
        Frames(3, 0.25f);
        Assert.Equal(1f, streak.transform.localScale.x);
        // Behind the camera, off the line between it and the streak.
        occluder.transform.position = new Vector3(0, 0, -5);
        wall.enabled = true;
        Frames(3, 0.25f);
        Assert.Equal(1f, streak.transform.localScale.x);
    }

    [Fact]
    public void LightningLightsFromItsCurveAndClearsOnDisable()
    {
        GameObject mesh = Cube(new Vector3(0, 0, 10));
        Lightning lightning = new GameObject("Lightning").AddComponent<Lightning>();
        // The curve starts negative, so the first frame gives colour 0 even though LIGHTNING_ON is
        // already set on another object's shared material.
        lightning.intensity = new AnimationCurve(new Keyframe(0, -2), new Keyframe(1, 2));
        Frames(1, 0.25f);
        Assert.Equal(0f, Shader.GetGlobalVector("g_lightningColor").x);
        Assert.True(mesh.renderer.sharedMaterial.IsKeywordEnabled("LIGHTNING_ON"));
        // At 1 s in total the curve reaches 2, which becomes the colour, and the direction points
        // straight up.
        Frames(1, 0.75f);
        Assert.Equal(2f, Shader.GetGlobalVector("g_lightningColor").x);
        Assert.Equal(1f, Shader.GetGlobalVector("g_lightningDir").y);

        // Disabling clears the colour and the keyword at once; re-enabling sets the keyword again
        // on the next frame.
        lightning.enabled = false;
        Assert.Equal(0f, Shader.GetGlobalVector("g_lightningColor").x);
        Assert.False(mesh.renderer.sharedMaterial.IsKeywordEnabled("LIGHTNING_ON"));
        lightning.enabled = true;
        Frames(1, 0.1f);
        Assert.True(mesh.renderer.sharedMaterial.IsKeywordEnabled("LIGHTNING_ON"));
    }

    [Fact]
    public void FakePointLightRaisesTheProbesInRangeOverTheBakedValues()
    {
        // Four probes along the x axis, each with 27 zeroed coefficients as baked values.
        LightmapSettings.lightProbes = new LightProbes(
            new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(3, 0, 0), new Vector3(10, 0, 0) }, new float[27 * 4]);
        LightProbesSPVoxel sp = null;
        Assert.True(LightProbesManager.OnLevelStart(ref sp));
        FakePointLight light = new GameObject("Light").AddComponent<FakePointLight>();
        light.color = Color.white;
        // A range of 2 from the origin covers the probes at 0 and 1 but not those at 3 and 10.
        light.range = 2;
        light.intensityCurve = new AnimationCurve(new Keyframe(0, 1));

        Frames(1, 0.1f);
        Assert.Equal(new List<int> { 0, 1 }, light.lightProbes);
        float[] lit = LightmapSettings.lightProbes.coefficients;
        // Probe 1: intensity 4 (scale) x 0.8 (falloff at half the range) x 2, times the band-0 term.
        Assert.Equal(0.2820948f * 6.4f * 2.956793f, lit[27], 3);
        // Index 54 starts the third probe, at x = 3, which stays dark.
        Assert.Equal(0f, lit[54]);
        // A second frame gives the same coefficients, so the light is applied over the baked
        // values rather than added again.
        Frames(1, 0.1f);
        Assert.Equal(lit, LightmapSettings.lightProbes.coefficients);
        // Resetting restores the baked coefficients.
        LightProbesManager.ResetLightProbe();
        Assert.Equal(new float[27 * 4], LightmapSettings.lightProbes.coefficients);
    }

    [Fact]
    public void MobileMovieManagerSendsARenderEventEachFrameWhileEnabled()
    {
        MobileMovieManager movie = new GameObject("Movie").AddComponent<MobileMovieManager>();
        Frames(3, 0.1f);
        // One plugin render event is sent per frame while enabled.
        Assert.Equal(3, GL.pluginEventCount);
        Assert.Equal((int)EVENTS.ANDROID_MOVIEEVENT_RENDER, GL.lastPluginEvent);
        // Once disabled, no further events are sent.
        movie.enabled = false;
        Frames(2, 0.1f);
        Assert.Equal(3, GL.pluginEventCount);
    }
}
