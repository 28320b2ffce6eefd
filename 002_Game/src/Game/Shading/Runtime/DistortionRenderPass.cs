using UnityEngine;

namespace Game.Shading.Runtime
{
    /// <summary>
    /// The camera's distortion pass: added to the camera on first need, enabled while some effect
    /// needs it.
    /// </summary>
    public class DistortionRenderPass : MonoBehaviour
    {
        int users = 0;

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
            pass.users++;
            pass.enabled = true;
        }

        /// <summary>
        /// The pass is disabled when the last effect that needed it lets go.
        /// </summary>
        public static void DisableDistortionRenderPassFor(Camera camera)
        {
            if (camera == null)
            {
                return;
            }
            DistortionRenderPass pass = camera.GetComponent<DistortionRenderPass>();
            if (pass == null || pass.users == 0)
            {
                return;
            }
            pass.users--;
            pass.enabled = pass.users > 0;
        }
    }
}
