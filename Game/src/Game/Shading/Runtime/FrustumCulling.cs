/*
 * Hides or shows the parent object's renderer each frame by testing the parent's renderer bounds
 * against a camera frustum. prepareForCulling caches the bounds once as a segment along their
 * longest axis, widened by two half-extent vectors, and isOutSideFrustum clips that segment
 * against the six planes. The planes sit in static fields shared by every instance: the first
 * getFrustumPlane call in a frame computes them, and the others reuse them until LateUpdate clears
 * the flag.
 */
using UnityEngine;
using System.Collections;



namespace Game.Shading.Runtime
{
	[ExecuteInEditMode]
	public class FrustumCulling : MonoBehaviour
	{
        /// <summary>
        /// Set once the planes are computed; any instance's LateUpdate clears it, so the next
        /// frame's first call recomputes them.
        /// </summary>
        static bool frustumDirty = false;
		static Plane[] frustumPlanes = null;

        Camera cullingCam = null;

		/// <summary>
		/// Segment endpoints: the bounds centre plus and minus the half-extent along the longest
		/// axis.
		/// </summary>
		Vector3 q1, q2;
		/// <summary>
		/// Half-extents along the two shorter axes; projected on a plane normal they give the
		/// radius r that the segment is widened by.
		/// </summary>
		Vector3 sExtent, tExtent;

		bool prepared = false;
		bool inDebugMode = false;
		void Start()
		{

		}
		
		void Awake()
		{
		}
		IEnumerator startTest(float waitTime)
		{
			while (true)
			{
				doTestCulling();
				yield return new WaitForSeconds(waitTime);
			}
		}
		void doTestCulling()
		{
			// Without a parent renderer there is nothing to cull, and no state is changed.
			if (transform.parent == null || transform.parent.gameObject.renderer == null)
			{
				return;
			}
			prepareForCulling();
			if (!isOutSideFrustum())
			{
				transform.parent.gameObject.renderer.enabled = true;
			}
			else
			{
				transform.parent.gameObject.renderer.enabled = false;
			}
		}
		
		void Update()
		{
			doTestCulling();
			drawDebug();
		}

        void LateUpdate()
        {
            frustumDirty = false;
        }

		void OnBecameVisible()
		{
			enabled = true;
		}

		/// <summary>
		/// Disabling stops Update, so the parent renderer keeps whatever the last test set.
		/// </summary>
		void OnBecameInvisible()
		{ 
			enabled = false;
		}
		
		public void prepareForCulling()
		{
			// Bounds are read only on the first call, so later moves or resizes of the parent are
			// not reflected.
			if (prepared)
				return;
			prepared = true;
			Bounds bounds = transform.parent.gameObject.renderer.bounds;
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;

			//找到最长的边;
			int largestEdge = (extents.x > extents.y ? (extents.x > extents.z ? 0 : (extents.y > extents.z ? 1 : 2)): (extents.y > extents.z ? 1 : 2));
			// Example: extents (3,1,2) give edge 0, so the segment runs along x with q1 =
			// centre+(3,0,0), sExtent (0,1,0) and tExtent (0,0,2).
			Vector3 primitive = (largestEdge == 0 ? Vector3.right : (largestEdge == 1 ? Vector3.up : Vector3.forward));
			Vector3 second_axis = (largestEdge == 0 ? Vector3.up : (largestEdge == 1 ? Vector3.forward : Vector3.right));
			Vector3 third_axis = (largestEdge == 0 ? Vector3.forward : (largestEdge == 1 ? Vector3.right : Vector3.up));

			//设置计算视锥体交点的参数
			q1 = center + new Vector3(primitive.x * extents.x, primitive.y * extents.y, primitive.z * extents.z);
			q2 = center - new Vector3(primitive.x * extents.x, primitive.y * extents.y, primitive.z * extents.z);

			sExtent = new Vector3(second_axis.x * extents.x, second_axis.y * extents.y, second_axis.z * extents.z);
			tExtent = new Vector3(third_axis.x * extents.x, third_axis.y * extents.y, third_axis.z * extents.z);
		}
		
		bool isOutSideFrustum()
		{
			// Camera.current is tried before Camera.main, and the first camera found is kept.
			if (cullingCam == null)
			{
				cullingCam = Camera.current;
			}
			if (cullingCam == null)
			{
				cullingCam = Camera.main;
			}
			if (cullingCam == null)
			{
				// With no camera, or no planes, the object counts as outside and its renderer is
				// hidden.
				return true;
			}

			getFrustumPlane();

			if (frustumPlanes == null)
			{
				return true;
			}

			float r, d_q1, d_q2, t;

			Vector3 v1 = q1, v2 = q2;

			for (int i = 0; i < 6; i++)
			{
				r = Mathf.Abs(Vector3.Dot(sExtent, frustumPlanes[i].normal)) + Mathf.Abs(Vector3.Dot(tExtent, frustumPlanes[i].normal));

				d_q1 = Vector3.Dot(frustumPlanes[i].normal, v1) + frustumPlanes[i].distance;
				d_q2 = Vector3.Dot(frustumPlanes[i].normal, v2) + frustumPlanes[i].distance;

				// Plane normals point into the frustum, so both endpoints at or below -r put the
				// whole box outside this plane.
				if (d_q1 <= -r && d_q2 <= -r)
					return true;

				// pb reside in the positive half space of current plane.
				if (d_q1 >= -r && d_q2 >= -r)
					continue;

				// A straddle of the last plane still leaves part of the box inside all six.
				if (i == 5)
					return false;

				//求解线段与平面的交点;
				t = Vector3.Dot(frustumPlanes[i].normal, v1 - v2);

				if (d_q1 < -r)
				{
					// Solves d(v1 + s(v2-v1)) = -r for s, moving the outside endpoint onto the
					// widened plane so later planes test only the part still inside.
					float temp = (r + d_q1) / t;
					v1 = v1 + (temp * (v2 - v1));
				}
				else
				{//d_q2 < -r)
					float temp = (r + d_q1) / t;
					v2 = v1 + (temp * (v2 - v1));
				}
			}

			// Reached when every plane had both endpoints at or above -r.
			return false;
		}

		
		void drawDebug()
		{
			// Only in the editor while playing; the B key toggles drawing of this object's own
			// bounds and the camera's far-plane outline.
			if (Application.isEditor && Application.isPlaying)
			{
				if (Input.GetKeyDown(KeyCode.B))
				{
					inDebugMode = !inDebugMode;
				}
				if (!inDebugMode)
				{
					return;
				}
				Bounds objBounds = gameObject.renderer.bounds;
				Vector3 center = objBounds.center;
				Vector3 extents = objBounds.extents;
				if (Application.isEditor)
				{
					Vector3[] polygonsPos = new Vector3[8]{center + new Vector3(-extents.x, -extents.y, -extents.z),
												center + new Vector3(-extents.x, -extents.y, extents.z),
												center + new Vector3(extents.x, -extents.y, extents.z),
												center + new Vector3(extents.x, -extents.y, -extents.z),
												center + new Vector3(-extents.x, extents.y, -extents.z),
												center + new Vector3(-extents.x, extents.y, extents.z),
												center + new Vector3(extents.x, extents.y, extents.z),
												center + new Vector3(extents.x, extents.y, -extents.z)};
					for (int i = 0; i < 4; i++)
					{
						int j = i;
						int k = (i + 1) % 4;
						Debug.DrawLine(polygonsPos[j], polygonsPos[k], Color.red);
					}
					for (int i = 0; i < 4; i++)
					{
						int j = i + 4;
						// k wraps j=7 back to 4, closing the top ring of corners.
						int k = (j + 1) % 4 + 4;
						Debug.DrawLine(polygonsPos[j], polygonsPos[k], Color.red);
					}
					for (int i = 0; i < 4; i++)
					{
						int j = i;
						int k = j + 4;
						Debug.DrawLine(polygonsPos[j], polygonsPos[k], Color.red);
					}

					// Screen corners projected to the far clip distance, joined to the camera
					// position to sketch the frustum.
					Vector3 leftTopPos = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, Camera.main.farClipPlane));
					Vector3 rightTopPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, Camera.main.farClipPlane));
					Vector3 rightBottPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, Camera.main.farClipPlane));
					Vector3 leftBottPos = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, Camera.main.farClipPlane));

					Vector3 cameraPos = Camera.main.transform.position;
					Debug.DrawLine(cameraPos, leftTopPos, Color.green);
					Debug.DrawLine(cameraPos, rightTopPos, Color.green);
					Debug.DrawLine(cameraPos, rightBottPos, Color.green);
					Debug.DrawLine(cameraPos, leftBottPos, Color.green);
					Debug.DrawLine(leftTopPos, rightTopPos, Color.green);
					Debug.DrawLine(rightTopPos, rightBottPos, Color.green);
					Debug.DrawLine(rightBottPos, leftBottPos, Color.green);
					Debug.DrawLine(leftBottPos, leftTopPos, Color.green);
				}
			}
		}
		void getFrustumPlane()
		{
			// Recomputes only when the shared planes are not yet fresh this frame; they come from
			// whichever instance's camera asks first.
			if (cullingCam && !frustumDirty)
			{
				frustumPlanes = GeometryUtility.CalculateFrustumPlanes(cullingCam);
                frustumDirty = true;
			}
		}
	}
}
