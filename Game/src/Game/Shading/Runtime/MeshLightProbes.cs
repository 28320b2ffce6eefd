/*
 * Each FakePointLight approximates a point light by adding spherical-harmonic terms into the
 * scene's baked light probes, using a static manager that holds two coefficient arrays: the baked
 * values captured at level start and a working copy that receives the additions. OnLevelStart must
 * succeed before anything else acts, since it builds or reuses the spatial partition used to find
 * probes near each light and sets bLevelStart. Each frame, PreFrame (called from every light's
 * Update, acted on once) restores the baked values and copies them into the working array. Each
 * light then adds its share in Update, and PostFrame (from LateUpdate, acted on once) assigns the
 * sums to the probes. When bRealLight is set, a light also feeds its colour, view-space position
 * and stencil setup to its own material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.Shading.Runtime
{
    /// <summary>
    /// Holds the baked probe coefficients and a working copy that fake point lights add into each
    /// frame.
    /// </summary>
    public static class LightProbesManager
    {
        /// <summary>
        /// Laid out 27 floats per probe: 9 SH terms times RGB.
        /// </summary>
        public static float[] coefficients = new float[0];
        /// <summary>
        /// Baked snapshot taken in OnLevelStart; PreFrame assigns it back to the probes and copies
        /// it into coefficients each frame, so lights add on top of baked light rather than on last
        /// frame's sums.
        /// </summary>
        public static float[] coefficientsOrg = new float[0];
        /// <summary>
        /// Indexed by probe index, in the same order as the 27-float blocks in the coefficient
        /// arrays; UpdateLightProbes reads the probe position from here.
        /// </summary>
        public static List<Vector3> probePositions = null;
        /// <summary>
        /// Shared scratch buffer of the nine basis values, overwritten on every
        /// AddSHDirectionalLight call before being read.
        /// </summary>
        public static float[] dirFactors = new float[9];

        /// <summary>
        /// Set by OnLevelStart; CollectLightProbes dereferences it without a null check.
        /// </summary>
        public static LightProbesSpacePartition lightprobesSP = null;

        /// <summary>
        /// True only after a successful OnLevelStart; collection, per-frame reset and probe updates
        /// all do nothing while it is false.
        /// </summary>
        public static bool bLevelStart = false;
        public static bool bInitialized = false;

        /// <summary>
        /// True between the frame's first PreFrame and the first PostFrame, which is how many
        /// lights share one reset and one push per frame.
        /// </summary>
        public static bool bReset = false;

        /// <summary>
        /// Finds every FakePointLight in the scene and has each gather its probe indices; does
        /// nothing before Initialize and OnLevelStart, without baked probes, or with no lights.
        /// </summary>
        public static void CollectProbesForFLs()
        {
            if (!bInitialized || !bLevelStart)
            {
                return;
            }
            if (LightmapSettings.lightProbes == null)
            {
                return;
            }
            FakePointLight[] fls = GameObject.FindObjectsOfType<FakePointLight>();
            if (fls == null || fls.Length == 0)
            {
                return;
            }
            if (Application.isEditor)
            {
                Debug.Log("CollectProbesForFLs : " + fls.Length);
            }
            for (int i = 0; i < fls.Length; i ++)
            {
                fls[i].collectLightProbes();
            }
        }

        /// <summary>
        /// Idempotent: after the first success it returns true at once, and probePositions is
        /// allocated only once.
        /// </summary>
        public static bool Initialize()
        {
            if (bInitialized)
            {
                return true;
            }

            if (probePositions == null)
            {
                probePositions = new List<Vector3>();
            }
            if (probePositions == null)
            {
                return false;
            }

            bInitialized = true; 
            Debug.Log("LightProbesManager : Initialized "); 
            return true;
        }

        /// <summary>
        /// Snapshots the baked coefficients and probe positions for the level; must run before
        /// lights collect or add to probes.
        /// </summary>
        public static bool OnLevelStart(ref LightProbesSPVoxel sp)
        {
            if (!Initialize())
            {
                return false;
            }
            // Cleared first so a failed start leaves the lights inactive.
            bLevelStart = false;
            if (LightmapSettings.lightProbes == null)
            {
				Debug.Log("LightProbesManager : OnLevelStart : failed cos the lightprobes not exist"); 
				return false;
            }
            // sp is passed by ref so a partition built here is written back to the caller and can
            // be handed in again later instead of being regenerated.
            if (sp == null)
            {
                sp = new LightProbesSPVoxel();
                if (sp == null)
                {
                    Debug.Log("LightProbesManager : OnLevelStart : Create LightProbesSPVoxel failed"); 
                    return false;
                }
                sp.GenerateSP();
            }
            
            lightprobesSP = sp;


            // Both arrays are resized to the baked length, 27 floats per probe, so 10 probes give
            // 270 floats in each.
            System.Array.Resize<float>(ref coefficients, LightmapSettings.lightProbes.coefficients.Length);
            System.Array.Copy(LightmapSettings.lightProbes.coefficients, coefficients, LightmapSettings.lightProbes.coefficients.Length);


            System.Array.Resize<float>(ref coefficientsOrg, LightmapSettings.lightProbes.coefficients.Length);
            System.Array.Copy(LightmapSettings.lightProbes.coefficients, coefficientsOrg, LightmapSettings.lightProbes.coefficients.Length);

            // Positions are replaced, not appended, so a second level start does not leave stale
            // probes behind.
            probePositions.Clear();
            probePositions.AddRange(LightmapSettings.lightProbes.positions);

            // Cleared so the next PreFrame performs a full restore.
            bReset = false;
            bLevelStart = true;

            // Outside play mode in the editor, lights gather their probes right here.
            if (Application.isEditor && !Application.isPlaying)
            {
                CollectProbesForFLs();
            }

   
            Debug.Log("LightProbesManager : OnLevelLoaded");
            
            return true;
        }
        
        /// <summary>
        /// Called by every light each frame, but bReset lets only the first call restore the baked
        /// values and clear the working copy.
        /// </summary>
        public static void PreFrame()
        {
            if (!bLevelStart)
            {
                return;
            }
            if (bReset)
            {
                return;
            }
            if (LightmapSettings.lightProbes == null)
            {
                return;
            }
            // The probes render from the baked copy until PostFrame assigns the accumulated sums.
            LightmapSettings.lightProbes.coefficients = coefficientsOrg;
            // Copying rather than sharing the array keeps coefficientsOrg unchanged while lights
            // add into coefficients.
            System.Array.Copy(coefficientsOrg, coefficients, coefficientsOrg.Length);

            bReset = true;
        }
        /// <summary>
        /// After all lights have added their share in Update, the sums are pushed to the probes
        /// once.
        /// </summary>
        public static void PostFrame()
        {
            if (!bLevelStart)
            {
                return;
            }
            if (LightmapSettings.lightProbes == null)
            {
                return;
            }
            // Acts only after a PreFrame this frame; clearing bReset makes later PostFrame calls
            // in the same frame return early and lets the next frame's first PreFrame restore
            // again.
            if (!bReset)
            {
                return;
            }
            LightmapSettings.lightProbes.coefficients = coefficients;
            bReset = false;
        }


        /// <summary>
        /// Puts the baked values back on the probes without touching the flags or the working
        /// array.
        /// </summary>
        public static void ResetLightProbe()
        {
            if (LightmapSettings.lightProbes && coefficientsOrg != null)
            {
                LightmapSettings.lightProbes.coefficients = coefficientsOrg;
            }
        }
        /// <summary>
        /// Requires OnLevelStart to have set lightprobesSP.
        /// </summary>
        public static bool CollectLightProbes(Vector3 center, float radius, ref List<int> result)
        {
           // The partition fills result with probe indices for the given sphere, and its return
           // value is passed through.
           return lightprobesSP.GetLightProbes(center, radius, ref result);
        }
    }

    /// <summary>
    /// Global switches read by every FakePointLight; bRealLight turns on the material and stencil
    /// updates, and lightProbeIntensityScale multiplies intensity before it reaches the probes.
    /// </summary>
    public static class FakePointLightSettings
    {
        public static bool bRealLight = false;
        public static bool enableFakePointLight = true;
        public static float lightProbeIntensityScale = 4.0f;
    }
    /// <summary>
    /// Approximates a point light by adding its SH contribution into nearby baked light probes each
    /// frame.
    /// </summary>
    public class FakePointLight : MonoBehaviour
    {
        /// <summary>
        /// Sampled by seconds since level load; when null, _intensity keeps its last value, which
        /// starts at 0.
        /// </summary>
        public AnimationCurve intensityCurve;

        /// <summary>
        /// Black by default, so a light adds nothing to the probes until a colour is set; range 0
        /// means half the x scale is used instead.
        /// </summary>
        public Color color = Color.black;
        public float range = 0;
        public Vector3 offset = Vector3.zero;

        protected Vector3 _position = Vector3.zero;
        protected float _intensity;
        protected float _range;

        /// <summary>
        /// Probe indices this light writes to; in play mode it is filled once and reused until
        /// ClearLightProbes empties it.
        /// </summary>
        public List<int> lightProbes;

        /// <summary>
        /// Remembers the last inside/outside result so the material is rewritten only when it
        /// changes.
        /// </summary>
        bool isEyeInside = false;
        Camera camera = null;

        public Vector3 Position
        {
            get { return _position; }
        }
        public float Range
        {
            get
            {
                return _range; 
            }
        }
        public float Intensity
        {
            get { return _intensity; }
        }

        /// <summary>
        /// setParams runs before the query so the current position, including offset, and the
        /// current range are used.
        /// </summary>
        public void collectLightProbes()
        {
            if (!LightProbesManager.bLevelStart)
            {
                return;
            }
            // In the editor outside play mode probes are gathered again every call so moving the
            // light is reflected; in play mode only while the list is empty.
			if ((Application.isEditor && !Application.isPlaying) || lightProbes == null || lightProbes.Count == 0)
			{
				if (lightProbes == null)
				{
				    lightProbes = new List<int>();
				}
				lightProbes.Clear();
                setParams();
                LightProbesManager.CollectLightProbes(_position, _range, ref lightProbes);
			}
        }

        /// <summary>
        /// Emptying the list makes the next collectLightProbes call gather probes again, even in
        /// play mode.
        /// </summary>
        public void ClearLightProbes()
        {
            if (lightProbes == null)
            {
                return;
            }
            lightProbes.Clear();
        }

        void Start()
        {
            
        }
		void OnEnable()
		{
            // The collider is disabled while the light is enabled.
            Collider co = gameObject.collider;
            if (co != null)
            {
                co.enabled = false;
            }
		}

        /// <summary>
        /// When bRealLight is set, turns off the normal-depth pass on the main camera.
        /// </summary>
        void OnDisable()
        {
            if (FakePointLightSettings.bRealLight)
            {
                NormalDepthRenderPass.DisableNormalDepthRenderPassFor(Camera.main);
            }
        }
		/// <summary>
		/// Visibility drives enabled, so Update and LateUpdate stop while the light volume is off
		/// screen.
		/// </summary>
		private void OnBecameVisible()
		{
			enabled = true;
		}	
		private void OnBecameInvisible()
		{
			enabled = false;
		}
		// Update is called once per frame
		void Update()
		{

            // Order matters: restore baked values, then add this light, and in LateUpdate push the
            // sums.
            LightProbesManager.PreFrame();
            collectLightProbes();
    		setParams();
            if (FakePointLightSettings.bRealLight)
            {
                CheckCameraInside();
                // The position is converted to view space, and w carries 1/range, e.g. 0.25 for
                // range 4.
                Vector3 posInCam = Camera.main.worldToCameraMatrix.MultiplyPoint(_position);
                gameObject.renderer.material.SetVector("_LightColor", new Vector4(color.r, color.g, color.b, _intensity));
                gameObject.renderer.material.SetVector("_LightPosVS", new Vector4(posInCam.x, posInCam.y, posInCam.z, 1.0f / _range));
            }
            UpdateLightProbes();
		}
        void LateUpdate()
        {
            LightProbesManager.PostFrame();
        }
		/// <summary>
		/// Refreshes intensity, range and position from the curve and transform; called every
		/// Update and before each probe collection.
		/// </summary>
		void setParams()
		{
            if (intensityCurve != null)
			    _intensity = intensityCurve.Evaluate(Time.timeSinceLevelLoad);
            // Without an explicit range the radius is half the x scale.
            _range = range > 0 ? range : gameObject.transform.localScale.x * 0.5f;
            _position = gameObject.transform.position + offset;
		}
        /// <summary>
        /// The camera is found once and cached; cameraChanged forces the material write on that
        /// first run even if the inside state matches the default.
        /// </summary>
        void CheckCameraInside()
        {
            bool cameraChanged = false;
            if (camera == null)
            {
                camera = Camera.main != null ? Camera.main : Camera.current;
                if (camera == null)
                {
                    return;
                }
                cameraChanged = true;
            }

            // This test uses half the x scale and the transform position, ignoring the range field
            // and offset that setParams applies.
            float range = gameObject.transform.localScale.x * 0.5f;

            // Inside the light volume, front faces are behind the eye, so the stencil and depth
            // setup switches to the back-face variant.
            bool isInside = (camera.transform.position - gameObject.transform.position).sqrMagnitude < range * range;
            if (cameraChanged || isInside != isEyeInside)
            {
                // Missing properties are only logged; the SetInt calls below still run.
                if (!gameObject.renderer.material.HasProperty("_StencilCompFront") ||
                     !gameObject.renderer.material.HasProperty("_StencilPassFrontOp") ||
                     !gameObject.renderer.material.HasProperty("_StencilCompBack") ||
                     !gameObject.renderer.material.HasProperty("_StencilPassBackOp"))
                {
                    Debug.LogWarning("There is no properties in the materail : " + gameObject.renderer.material.name);
                }
                isEyeInside = isInside;
                // Inside, depth testing is set to Always and the stencil change moves to the
                // depth-fail ops; outside, pass ops change the stencil and depth uses LessEqual.
                if (isEyeInside)
                {
                    Debug.LogWarning("is Inside");
                    gameObject.renderer.material.SetInt("_ZComp", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.renderer.material.SetInt("_StencilCompFront", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.renderer.material.SetInt("_StencilPassFrontOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.renderer.material.SetInt("_StencilZFailFrontOp", (int)UnityEngine.Rendering.StencilOp.DecrementWrap);
                    gameObject.renderer.material.SetInt("_StencilCompBack", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.renderer.material.SetInt("_StencilPassBackOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.renderer.material.SetInt("_StencilZFailBackOp", (int)UnityEngine.Rendering.StencilOp.IncrementWrap);
                }
                else
                {
                    gameObject.renderer.material.SetInt("_StencilCompFront", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.renderer.material.SetInt("_StencilPassFrontOp", (int)UnityEngine.Rendering.StencilOp.IncrementWrap);
                    gameObject.renderer.material.SetInt("_StencilZFailFrontOp", (int)UnityEngine.Rendering.StencilOp.Keep);

                    gameObject.renderer.material.SetInt("_StencilCompBack", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.renderer.material.SetInt("_StencilPassBackOp", (int)UnityEngine.Rendering.StencilOp.DecrementWrap);
                    gameObject.renderer.material.SetInt("_StencilZFailBackOp", (int)UnityEngine.Rendering.StencilOp.Keep);

                    gameObject.renderer.material.SetInt("_ZComp", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
                }
            }
        }
        void UpdateLightProbes()
        {
            if (!LightProbesManager.bLevelStart)
            {
                return;
            }
			// A light that has not collected yet has no probes, so nothing is added this frame.
			if (lightProbes == null)
			{
				return;
			}
            {
                int probeIndex;
            	for (int i = 0; i < lightProbes.Count; i ++)
            	{
            	    // Example: probe 3 writes floats 81 to 107, and the intensity passed on is the
            	    // curve value times lightProbeIntensityScale, 4 by default.
            	    probeIndex = lightProbes[i];
                    // Each probe's block starts at probe index times 27.
                    AddSHPointLight(color, _position, _range, _intensity * FakePointLightSettings.lightProbeIntensityScale , probeIndex * 9 * 3, LightProbesManager.probePositions[probeIndex]);
            	}
            }
        }
        
        /// <summary>
        /// Adds one light direction's nine SH terms, scaled by colour and intensity, into the
        /// working coefficients at the given block start; direction is expected to be unit length.
        /// </summary>
        void AddSHDirectionalLight(Color color, Vector3 direction, float intensity, int index)
        {
            // Evaluates the 9 SH basis functions, bands 0 to 2, for the light direction.
            float k0 = 0.2820948f;                //0.5*sqrt(1/pi) y(l=0,m=0)
            float k1 = 0.48860252f;                //sqrt(3./(4.*pi))
            float k2 = 1.0925485f;                //0.5*sqrt(15./pi)
            float k3 = 0.94617474f;                //0.75*sqrt(5./pi);
            float k4 = 0.54627424f;                //0.25*sqrt(15./pi)
            // One third, subtracted from z squared in the band-2 z term.
            float k5 = 0.33333334f;
            LightProbesManager.dirFactors[0] = k0;
            LightProbesManager.dirFactors[1] = -direction.y * k1;
            LightProbesManager.dirFactors[2] = direction.z * k1;
            LightProbesManager.dirFactors[3] = -direction.x * k1;

            LightProbesManager.dirFactors[4] = direction.x * direction.y * k2;
            LightProbesManager.dirFactors[5] = -direction.y * direction.z * k2;
            LightProbesManager.dirFactors[6] = (direction.z * direction.z - k5) * k3;
            LightProbesManager.dirFactors[7] = -direction.x * direction.z * k2;
            LightProbesManager.dirFactors[8] = (direction.x * direction.x - direction.y * direction.y) * k4;

			float colorScale = 2.956793f;

            // Intensity is doubled and then multiplied by colorScale per channel, so red 1 at
            // intensity 0.5 gives 1 × 1 × 2.956793 added through each factor.
            intensity *= 2; 
            float colorR = color.r * intensity * colorScale;
            float colorG = color.g * intensity * colorScale;
            float colorB = color.b * intensity * colorScale;


            for (int i = 0; i < 9; i++)
            {
                float factor = LightProbesManager.dirFactors[i];
                // Coefficients are interleaved RGB, so term i of a probe sits at index + 3*i.
                LightProbesManager.coefficients[index + 3 * i] += factor * colorR;
                LightProbesManager.coefficients[index + 3 * i + 1] += factor * colorG;
                LightProbesManager.coefficients[index + 3 * i + 2] += factor * colorB;
            }
        }

        /// <summary>
        /// The direction points from the probe toward the light, so probes on different sides of
        /// the light receive different signs on the band-1 terms.
        /// </summary>
        void AddSHPointLight(Color color, Vector3 position, float range, float intensity, int index, Vector3 probePosition)
        {
            Vector3 direction = position - probePosition;
            // Falloff 1/(1 + d²/range²): half intensity at d equal to range, 0.2 at twice the
            // range.
            float att = 1.0f / (1.0f + direction.sqrMagnitude / (range * range));
            // If the light sits exactly on the probe, normalized returns the zero vector, leaving
            // only terms 0 and 6 nonzero.
            AddSHDirectionalLight(color, direction.normalized, intensity * att, index);
        }

        /// <summary>
        /// Draws the same radius rule as setParams, half the x scale when range is 0, but at the
        /// transform position without offset.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0, 1.0f, 0, 0.25f);
            Gizmos.DrawSphere(gameObject.transform.position, range > 0 ? range : gameObject.transform.localScale.x * 0.5f);
        }
    }
}
