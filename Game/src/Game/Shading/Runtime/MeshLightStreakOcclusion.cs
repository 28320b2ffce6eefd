/*
 * Fades a light-streak object out when the main camera cannot see it and back in when it can, and
 * turns it to face the camera each frame. While the object is visible, a coroutine started by name
 * tests every rayTestIntervalTime seconds whether it is off screen or behind an occluder-layer
 * collider, and sets a fade target. LateUpdate then scales from the current size toward zero or
 * the original size over fadeTime. Static settings switch the whole behaviour off and set the
 * interval and layer mask.
 */
using UnityEngine;
using System.Collections;


namespace Game.Shading.Runtime
{
    public static class LightStreakSettings
    {
        public static bool enableStreak = true;
        /// <summary>
        /// Seconds between occlusion tests; read when the coroutine starts, so changes apply from
        /// the next time the streak becomes visible.
        /// </summary>
        public static float rayTestIntervalTime = 0.1f;
        /// <summary>
        /// Computed once, when the class is first used, from the layer name.
        /// </summary>
        public static int lightStreakOccluderMask = 1 << LayerMask.NameToLayer("LightStreakOccluder");
    }
	[ExecuteInEditMode]
	public class LightStreakOcclusion : MonoBehaviour
	{
        /// <summary>
        /// Seconds for a full fade; a reversal mid-fade takes the same time even over a shorter
        /// distance.
        /// </summary>
        public float fadeTime = 0.5f;


        /// <summary>
        /// Time into the current fade; at fadeTime or more LateUpdate leaves the scale alone.
        /// </summary>
        float fadingT = 0;
        int state = 0; //start = 0, -1 = to hide(show-->hide);1 = to show(hide --> show)
        bool visible = false;

        Vector3 originalScale = Vector3.one;
        /// <summary>
        /// Scale at the start of the current fade, so a reversal continues from where the last fade
        /// stopped.
        /// </summary>
        Vector3 startScale = Vector3.one;
        Vector3 targetScale = Vector3.zero;

        public static bool enableStreak = true;

		void Start()
		{
            originalScale = startScale = gameObject.transform.localScale;
		}
        void OnBecameVisible()
		{
            if (!LightStreakSettings.enableStreak)
            {
                return;
            }
			enabled = true;
            // Started and stopped by name so the call in OnBecameInvisible can find it; disabling
            // the component alone would not stop it.
            StartCoroutine("startTestOcclusion", LightStreakSettings.rayTestIntervalTime);
		}	
		void OnBecameInvisible()
		{
            if (!LightStreakSettings.enableStreak)
            {
                return;
            }
			enabled = false;
            StopCoroutine("startTestOcclusion");
		}
		IEnumerator startTestOcclusion(float waitTime)
		{
			while (true)
			{
				doTestOcclusion();
				yield return new WaitForSeconds(waitTime);
			}
		}
		void doTestOcclusion()
		{
            if (!LightStreakSettings.enableStreak)
            {
                // Switching the feature off disables the component, which stops LateUpdate but not
                // the coroutine.
                enabled = false;
                return;
            }
            if (Camera.main == null)
            {
                return;
            }
            bool blocked = false;
            Vector3 posInScreen = Camera.main.WorldToScreenPoint(gameObject.transform.position);
            // A position off screen counts as blocked, so the streak also fades out at the screen
            // edge.
            blocked = (posInScreen.x < 0 || posInScreen.x > Camera.main.pixelWidth ||
                posInScreen.y < 0 || posInScreen.y > Camera.main.pixelHeight);
            if(!blocked)
            {
                // The ray runs from the streak toward the camera, up to the camera or 500 units,
                // whichever is nearer, and only hits the occluder layer.
                Vector3 toCamera = Camera.main.transform.position - gameObject.transform.position;
                blocked = Physics.Raycast(gameObject.transform.position,
                                                        toCamera,
                                                        Mathf.Min(500, toCamera.magnitude),
                                                        LightStreakSettings.lightStreakOccluderMask);
            }
            // State 0 counts as shown, so a first blocked result starts a fade out, while a first
            // clear one changes nothing.
            if (blocked && state >= 0)
            {
                state = -1;
                fadingT = 0;
                startScale = gameObject.transform.localScale;
                targetScale = Vector3.zero;   
            }
            else if (!blocked && state < 0)
            {
                state = 1;
                fadingT = 0;
                startScale = gameObject.transform.localScale;
                targetScale = originalScale;
            }
		}

        void LateUpdate()
        {
            if (Camera.main == null)
            {
                return;
            }
            // Facing the camera happens even when the feature is switched off.
            Vector3 relativePosition = Camera.main.transform.position - gameObject.transform.position;
            relativePosition.Normalize();
            gameObject.transform.forward = relativePosition;
            if (!LightStreakSettings.enableStreak)
            {
                return;
            }
            if (fadingT < fadeTime)
            {
                if (state == -1 || state == 1)//fade
                {
                    fadingT += Time.deltaTime;
                    // Example: fadeTime 0.5 and frames of 0.1 s give t 0.2 after the first frame,
                    // so a fade from (1,1,1) to zero is at 0.8.
                    float t = fadingT / fadeTime;
                    if (t > 1)
                    {
                        fadingT = fadeTime;
                        t = 1.0f;
                    }

                    gameObject.transform.localScale = (targetScale - startScale) * t + startScale;
                }
            }
        }
        void OnDrawGizmos() 
        {
            Gizmos.color = new Color(0.2f, 0.3f, 3, 0.35f);
            Gizmos.matrix = transform.localToWorldMatrix;
        }
	}	
}
