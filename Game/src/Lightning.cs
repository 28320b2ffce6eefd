/*
 * While enabled, drives a global lightning flash. Each frame it samples the intensity curve at
 * Time.time / durationScale, scales and clamps the sample, and publishes the resulting colour and
 * normalized direction as global shader vectors. On the first Update after enabling, it turns on
 * LIGHTNING_ON in the shared material of every MeshRenderer found. OnDisable zeroes both globals
 * and turns that keyword off again.
 */
using System;
using UnityEngine;

public class Lightning : MonoBehaviour 
{
    public float durationScale = 1f;
    public float intensityScale = 1f;
    public Color color = Color.white;
    public AnimationCurve intensity;
    [Range(-1f, 1f)]
    public float lightningDirX = 0f;
    [Range(-1f, 1f)]
    public float lightningDirY = 1f;
    [Range( -1f, 1f)]
    public float lightningDirZ = 0f;

    private Texture2D lightmapOriginal = null;

    private float intervalNext = 0f;
    private float currentT = 0f;
    private float lightningDuration = 0f;

    private bool enableLightningForAll = false;

    // Use this for initialization
	void Start () 
    {
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        Shader.SetGlobalVector("g_lightningColor", new Vector4(0, 0, 0, 0));
        Shader.SetGlobalVector("g_lightningDir", Vector3.zero);
        // Clearing the flag lets the next enable run EnableLightningForAll again.
        enableLightningForAll = false;

        MeshRenderer[] allItems = FindObjectsOfType<MeshRenderer>();
        if(allItems != null && allItems.Length > 0)
        {
            for (int i = 0; i < allItems.Length; i++)
            {
                if (allItems[i] != null)
                {
                    if (allItems[i].sharedMaterial != null)
                    {
                        allItems[i].sharedMaterial.DisableKeyword("LIGHTNING_ON");
                    }
                }
            }

           
        }
    }
	
	// Update is called once per frame
	void Update () 
    {
        // Runs once after each enable; renderers created later never get LIGHTNING_ON.
        this.EnableLightningForAll();

        //闪电
        float intensityEvaluate = intensity.Evaluate(Time.time / durationScale) * intensityScale;
        // A negative sample, say -0.3, becomes 0, so the colour sent is black rather than negated.
        intensityEvaluate = Mathf.Max(0f, intensityEvaluate);
        Vector3 v = new Vector3(lightningDirX, lightningDirY, lightningDirZ);
        v.Normalize();
        // Multiplying a Color by a scalar also scales alpha, so alpha follows the intensity too.
        Color c = color * intensityEvaluate;
        Shader.SetGlobalVector("g_lightningColor", new Vector4(c.r, c.g, c.b, c.a));
        Shader.SetGlobalVector("g_lightningDir", v);
	}

    void EnableLightningForAll()
    {
        if (enableLightningForAll == true)
            return;

        MeshRenderer[] allItems = FindObjectsOfType<MeshRenderer>();
        if (allItems != null && allItems.Length > 0)
        {
            for (int i = 0; i < allItems.Length; i++)
            {
                if (allItems[i] != null)
                {
                    if (allItems[i].sharedMaterial != null)
                    {
                        // This edits the shared material asset, so every renderer that uses the
                        // asset gets the keyword.
                        allItems[i].sharedMaterial.EnableKeyword("LIGHTNING_ON");
                    }
                }
            }

           
        }

        enableLightningForAll = true;
    }
}
