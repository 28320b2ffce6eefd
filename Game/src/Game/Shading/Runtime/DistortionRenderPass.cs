using UnityEngine;

namespace Game.Shading.Runtime
{
    /// <summary>
    /// The camera's distortion pass: added to the camera on first need, enabled while some effect
    /// needs it.
    /// </summary>
    public class DistortionRenderPass : MonoBehaviour
    {
        public static void EnableDistortionRenderPassFor(Camera camera)
        {
            if (camera == null)
            {
                return;
            }
            DistortionRenderPass pass = camera.GetComponent<DistortionRenderPass>();
            if (pass == null)
            {
                pass = camera.gameObject.AddComponent<DistortionRenderPass>();
            }
            pass.enabled = true;
        }

        /// <summary>
        /// The pass stays on while some enabled effect needs it, also one enabled before the
        /// camera existed, and goes off when the last one lets go.
        /// </summary>
        public static void DisableDistortionRenderPassFor(Camera camera)
        {
            if (camera == null)
            {
                return;
            }
            DistortionRenderPass pass = camera.GetComponent<DistortionRenderPass>();
            if (pass == null)
            {
                return;
            }
            pass.enabled = System.Array.Exists(FindObjectsOfType<MeshExplosionDistortion>(), effect => effect.enabled);
        }
    }
}
