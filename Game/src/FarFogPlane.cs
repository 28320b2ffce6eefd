/*
 * Drives a far fog effect drawn by this object's mesh. ResetFog pushes the fog settings as global
 * shader values, and Update places the mesh in front of the main camera, or the current one if
 * there is no main camera, and gives its shader the inverse view-projection matrix. In the editor
 * ResetFog runs every frame so inspector edits show at once; otherwise only Start calls it.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class FarFogPlane : MonoBehaviour
{
    public bool fogEnable = true;
    public Vector3 fogSectionNormal = new Vector3(1,0,0);
    public float fogSectionDistance = 33.7f;
    public float fogTransition = 12.5f;
    public Color fogColor1 = new Color(0,0,1);
    public Color fogColor2 = new Color(1,0,0);
    public float fogStart = 10f;
    public float fogEnd = 50f;
    public float fogIntensity = 1f;

    // Use this for initialization
    void Start()
    {
        this.GetComponent<MeshRenderer>().castShadows = false;
        this.GetComponent<MeshRenderer>().receiveShadows = false;

        ResetFog();
    }
	
    // Update is called once per frame
    void Update()
    {
        if (Application.isEditor)
            ResetFog();

        Camera mainCam = null;
        if (Camera.main == null)
        {
            mainCam = Camera.current;
        }
        else
        {
            mainCam = Camera.main;
        }

        if (mainCam == null)
            return;

        // A camera-space z of -20 is 20 units in front of the camera, because Unity camera space
        // looks down negative z.
        transform.position = mainCam.cameraToWorldMatrix * new Vector4(0, 0, -20, 1);
        Matrix4x4 v = mainCam.projectionMatrix * mainCam.worldToCameraMatrix;
        v = v.inverse;
        if (renderer.sharedMaterial != null)
            renderer.sharedMaterial.SetMatrix("_vpInverse", v);
    }

    public void ResetFog()
    {
        fogSectionNormal.Normalize();
        Shader.SetGlobalVector("g_fogSectionNormal", fogSectionNormal);
        Shader.SetGlobalFloat("g_fogSectionDistance", fogSectionDistance);
        // The value is sent as a reciprocal: a fogTransition of 12.5 gives 0.08, and a value of 0
        // gives infinity.
        Shader.SetGlobalFloat("g_fogTransition", 1/fogTransition);
        Shader.SetGlobalColor("g_fogColor1", fogColor1);
        Shader.SetGlobalColor("g_fogColor2", fogColor2);
        Shader.SetGlobalFloat("g_fogStart", fogStart);
        if (fogEnable)
            Shader.SetGlobalFloat("g_fogRange", fogIntensity / (fogEnd - fogStart));
        else
            Shader.SetGlobalFloat("g_fogRange", 0);
        renderer.enabled = fogEnable;
    }
}
