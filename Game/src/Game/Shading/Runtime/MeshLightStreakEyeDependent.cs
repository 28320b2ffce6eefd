/*
 * Scales a light-streak object by how closely the direction to the camera matches the light
 * direction reflected about its parent's down axis, and turns it to face the camera. A static
 * switch turns off the visibility toggling and all per-frame work.
 */
using UnityEngine;


namespace Game.Shading.Runtime
{
    public static class LightStreakEyeDependentSettings
    {
        /// <summary>
        /// When false, the streak keeps whatever scale and enabled state it last had.
        /// </summary>
        public static bool enableStreakEyeDependent = true;
    }
	public class LightStreakEyeDependent : MonoBehaviour
	{
		/// <summary>
		/// The three components are normalized together when used; all zero leaves a zero light
		/// direction and so a zero scale.
		/// </summary>
		[Range(-1.0f, 1.0f)]
		public float lightDirX;
		[Range(-1.0f, 1.0f)]
		public float lightDirY;
		[Range(-1.0f, 1.0f)]
		public float lightDirZ;

        Camera camera = null;
        /// <summary>
        /// Full size taken in Start; the computed factor always multiplies this value, never the
        /// current scale.
        /// </summary>
        Vector3 originalScale = Vector3.one;
        Vector3 startScale = Vector3.one;

        /// <summary>
        /// Stays zero without a parent, and then the reflected direction equals the light
        /// direction.
        /// </summary>
        Vector3 realNormal = Vector3.zero;

		void Start()
		{
            originalScale = startScale = gameObject.transform.localScale;
		}
        void OnBecameVisible()
		{
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
            {
                return;
            }
			enabled = true;
		}	
		void OnBecameInvisible()
		{
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
            {
                return;
            }
			enabled = false;
		}

        void LateUpdate()
        {
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
            {
                return;
            }
            if (gameObject.transform.parent != null)
            {
                realNormal = -gameObject.transform.parent.up;
                realNormal.Normalize();
            }
            // Camera.main is tried before Camera.current, and the first camera found is kept.
            if (camera == null)
            {
                camera = Camera.main;
                if (camera == null)
                {
                    camera = Camera.current;
                }
            }
            if (camera == null)
            {
                return;
            }
            Vector3 relativePosition = camera.transform.position - gameObject.transform.position;
            relativePosition.Normalize();

            Vector3 sunLightDir = new Vector3(lightDirX, lightDirY, lightDirZ);
            sunLightDir.Normalize();

            // Reflects only while the light points along the normal; at a dot of zero or less it
            // is left unchanged. Example: light (0,-1,0) with normal (0,-1,0) gives (0,1,0).
            Vector3 sunReflectDir = sunLightDir - 2 * realNormal * Mathf.Clamp01(Vector3.Dot(sunLightDir, realNormal));

            float dotV = Vector3.Dot(relativePosition, sunReflectDir);
 
            // Alignments below 0.2, negative ones included, hide the streak entirely.
            if (dotV < 0.2f)
            {
	            dotV = 0;
            }

            // The cube sharpens the falloff: a dot of 0.5 gives an eighth of full size, 1 gives
            // full size.
            gameObject.transform.localScale = dotV * dotV * dotV *  originalScale;

            gameObject.transform.forward = relativePosition;
        }
        void OnDrawGizmos() 
        {
            Gizmos.color = new Color(0.2f, 0.3f, 3, 0.35f);
            Gizmos.matrix = transform.localToWorldMatrix;
        }
	}	
}
