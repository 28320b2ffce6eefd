using UnityEngine;

namespace Game.Shading.Runtime
{
    /// <summary>
    /// The camera's normal-depth pass, kept on the camera.
    /// </summary>
    public class NormalDepthRenderPass : MonoBehaviour
    {
        /// <summary>
        /// A null camera or one without the pass is ignored; the component is disabled, not
        /// removed.
        /// </summary>
        public static void DisableNormalDepthRenderPassFor(Camera camera)
        {
            if (camera == null)
            {
                return;
            }
            NormalDepthRenderPass pass = camera.GetComponent<NormalDepthRenderPass>();
            if (pass != null)
            {
                pass.enabled = false;
            }
        }
    }
}
