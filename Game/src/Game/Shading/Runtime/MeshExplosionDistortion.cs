/*
 * Drives a distortion material on this object's renderer from two animation curves. Enabling and
 * disabling the component register and unregister the distortion render pass for the main camera,
 * and visibility callbacks toggle enabled, so going off screen also removes the pass. Each
 * LateUpdate, when Distortion is on, it advances a timer and writes strength, base colour alpha
 * and inverse screen size to the material.
 */
using UnityEngine;
namespace Game.Shading.Runtime
{
	[DisallowMultipleComponent] 
	public class MeshExplosionDistortion : MonoBehaviour
	{
        public bool Distortion;         //是否添加扭曲效果
        public AnimationCurve DistortionStrength;
        public AnimationCurve DistortionAlpha;
        float distortTime;
        float LifeTime = 1;
        bool IsLoop = true;
        /// <summary>
        /// Cached in Start, so it is null until Start has run.
        /// </summary>
        Renderer renderer;
		private void Start()
		{
            renderer = this.gameObject.renderer;
		}
        
		void OnEnable()
		{      
            DistortionRenderPass.EnableDistortionRenderPassFor(Camera.main);
		}
		void OnDisable()
		{
            if (this.Distortion)
            {
                // Resetting here makes the next enable start again from the start of the curves.
                distortTime = 0;
            }
            DistortionRenderPass.DisableDistortionRenderPassFor(Camera.main);
		}

		private void OnBecameVisible()
		{
            enabled = true;
		}
		private void OnBecameInvisible()
		{
			enabled = false;
		}
        private void LateUpdate()
        {
            Distort();
        }
        void Distort()
        {
            if (!Distortion)
                return;
            // Progress is normalized to 0..1 over LifeTime; looping wraps to 0, otherwise it holds
            // at the last curve value.
            distortTime += Time.deltaTime;
            if (distortTime >= LifeTime)
            {
                if (IsLoop)
                {
                    distortTime = 0;
                }
                else
                {
                    distortTime = LifeTime;
                }
            }
            else if (distortTime < 0)
            {
                distortTime = 0;
            }
            // With LifeTime 1 the curves are sampled directly by elapsed seconds, e.g. 0.25 s
            // gives time 0.25.
            float time = distortTime / LifeTime;
            // Example: a curve value of 2 gives 2000; a value of 7 is clamped to 5 and gives 5000.
            float strength = Mathf.Clamp(this.DistortionStrength.Evaluate(time), -5, 5) * 1000;//(-5,5)之间比较合适,象征扭曲程度
            float alpha = Mathf.Clamp(this.DistortionAlpha.Evaluate(time), 0, 1);
            // Reading renderer.material gives this renderer its own material instance, so the
            // writes below do not change the shared material.
            Color color = gameObject.renderer.material.GetColor("_baseColor");
            color.a = alpha;
            renderer.material.SetFloat("_strength", strength);
            renderer.material.SetColor("_baseColor", color);
            // Size of one screen pixel, e.g. (1/1920, 1/1080) at 1920x1080.
            renderer.material.SetVector("_screenParam", new Vector4(1f / Screen.width, 1f / Screen.height, 0, 0));
        }
	}
}
