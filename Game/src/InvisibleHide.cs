/*
 * Every _CheckTime seconds, turns this object's renderer off when a shrunken copy of its bounds
 * lies outside the main or current camera's frustum, and turns it back on when the box is inside.
 * _PassTime starts equal to _CheckTime, so the first check runs on the first frame.
 */
using UnityEngine;

/// <summary>
/// 隐藏什么也看不到的物体
/// </summary>
public class InvisibleHide : MonoBehaviour
{
    public Vector3 _BoundsScale = new Vector3(0.5f, 0.05f, 0.5f);
    public float _CheckTime = 0.2f;
    private float _PassTime = 0.2f;

	// Update is called once per frame
	void Update ()
    {
        _PassTime += Time.deltaTime;
        if (_PassTime > _CheckTime)
        {
            _PassTime = 0;
            Camera mainCamera = null;
            if (Camera.main != null)
                mainCamera = Camera.main;
            else if (Camera.current != null)
                mainCamera = Camera.current;
            else
                return;

            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
            Vector3 boundsSize = renderer.bounds.size;
            // The default scale (0.5, 0.05, 0.5) makes the box half as wide and deep and a
            // twentieth as tall, around the same centre.
            boundsSize.x *= _BoundsScale.x;
            boundsSize.y *= _BoundsScale.y;
            boundsSize.z *= _BoundsScale.z;

            Bounds bounds = new Bounds(renderer.bounds.center, boundsSize);
            bool visible = GeometryUtility.TestPlanesAABB(planes, bounds);
            if (visible != renderer.enabled)
                renderer.enabled = visible;
        }
	}
}
