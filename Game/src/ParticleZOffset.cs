/*
 * Pushes an object toward or away from the camera along its view axis. With UseShaderZOffset, the
 * value goes to each child particle system's material as _ZOffset on enable and every frame.
 * Otherwise Update moves the transform itself, either from a position recorded once or, in Dynamic
 * mode, from the current position with last frame's shift removed.
 */
using UnityEngine;

public class ParticleZOffset : MonoBehaviour {

    public bool UseShaderZOffset;
    public bool Dynamic;

	[SerializeField]
    public float ZOffset;//基于摄像机的Z轴偏移量（如果该对象本身处于摄像机中线，那么沿着摄像机朝向方向走，原在中线）

    ParticleSystem[] pss;
    Camera CameraMain;
    Transform tm;

    /// <summary>
    /// This value is a sentinel meaning "not yet recorded". A real position of exactly (-100000,
    /// -100000, -100000) would be taken as unset.
    /// </summary>
    Vector3 org_pos = new Vector3(-100000,-100000,-100000);

    /// <summary>
    /// The world shift that dynamic mode last applied, taken off again before the next one.
    /// </summary>
    Vector3 dynamic_shift = Vector3.zero;


    void OnEnable()
    {
        SetZOffset();
    }

    void SetZOffset() 
    {
        //继续按运动逻辑处理，并且改一下shader（相当于把旋转视角那块bias放后面弄）
        if (UseShaderZOffset)
        {
            if (pss == null)
            {
                pss = gameObject.GetComponentsInChildren<ParticleSystem>();
            }
            if (pss == null)
            {
                return;
            }
            for (int i = 0; i < pss.Length ; ++i)
            {
                // renderer.material gives each particle renderer its own material instance, so the
                // offset does not reach other objects that share the asset.
                pss[i].renderer.material.SetFloat("_ZOffset", ZOffset);
            }
        }
    }

	// Update is called once per frame
	void Update () 
    {
        if (UseShaderZOffset)
        {
            SetZOffset();
        }
        else
        {
            // The camera is looked up only while the field is unset, and the result is cached for
            // later frames.
            if (CameraMain == null)
            {
                CameraMain = Camera.main;
                if (CameraMain == null)
                {
                    CameraMain = GameObject.Find("Main Camera").camera;
                }
                if (CameraMain == null)
                {
                    Debug.LogError("Can't find the Camera Object");
                }
            }
            if (tm == null)
            {
                tm = gameObject.transform;
            }
            //这样计算所得目的是使得对象坐标系下的Z位移后得到目的坐标系下的位移
            //如果不是动态，那么保持初始坐标
            if (Dynamic == false)
            {
                if (org_pos.Equals(new Vector3(-100000, -100000, -100000)))
                {
                    org_pos = tm.position;
                }
                // For example, a camera-space point at z = -5 with ZOffset 2 ends at z = -3, which
                // is 2 units nearer the camera, since camera space looks down negative z.
                Vector3 pt = CameraMain.worldToCameraMatrix.MultiplyPoint(org_pos);
                pt.z += ZOffset;
                tm.position = CameraMain.cameraToWorldMatrix.MultiplyPoint(pt);
            }
            else
            {
                // Dynamic mode offsets the current position without last frame's shift, so the
                // object follows its own motion and the shift does not accumulate.
                Vector3 dynamic_pos = tm.position - dynamic_shift;
                Vector3 pt = CameraMain.worldToCameraMatrix.MultiplyPoint(dynamic_pos);
                pt.z += ZOffset;
                tm.position = CameraMain.cameraToWorldMatrix.MultiplyPoint(pt);
                dynamic_shift = tm.position - dynamic_pos;
            }
        }
	}
}
