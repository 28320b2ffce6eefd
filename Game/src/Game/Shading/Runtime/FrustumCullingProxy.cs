/*
 * Gives its object a child proxy that carries a FrustumCulling component, which then culls this
 * object's renderer. The proxy's one-triangle mesh has bounds sized like this object's renderer
 * bounds, so the proxy's visibility callbacks switch the culling component on and off.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
	public class FrustumCullingProxy : MonoBehaviour
	{
		GameObject proxyGO = null;
		void Start()
		{
			createProxyGO();
		}

		void Awake()
		{
		}

		void OnDestroy()
		{
			if (proxyGO != null)
			{
				// The mesh was created here with new Mesh, so it is destroyed along with this
				// component.
				Destroy(proxyGO.GetComponent<MeshFilter>().sharedMesh);
			}
			proxyGO = null;
		}
		
		void createProxyGO()
		{
			if (proxyGO == null)
			{
				Vector3[] vertices = new Vector3[]{Vector3.right, 
										Vector3.up,
										Vector3.forward,
				};
				int[] triangles = new int[]{
										0,  1,  2						
				};
				Mesh dummyMesh = new Mesh();
				dummyMesh.vertices = vertices;
				dummyMesh.triangles = triangles;
				Bounds objBounds = gameObject.renderer.bounds;
				// Bounds are centred on the proxy and take their size from the host's bounds at
				// this moment.
				dummyMesh.bounds = new Bounds(Vector3.zero, objBounds.size);

				proxyGO = new GameObject(gameObject.name + "_FCProxy");
				Debug.Log(proxyGO.name + "is generated!");
				proxyGO.transform.parent = gameObject.transform;
				proxyGO.AddComponent<MeshFilter>();
				proxyGO.GetComponent<MeshFilter>().sharedMesh = dummyMesh;
				proxyGO.AddComponent<MeshRenderer>();
				// Position and rotation are set once; afterwards the proxy follows only as a child
				// of the host.
				proxyGO.transform.position = gameObject.transform.position; //取消毎フレームの更新;
				proxyGO.transform.rotation = Quaternion.identity;
				proxyGO.AddComponent<FrustumCulling>();

			}
		}
	}
}
