/*
 * Holds a character's shading settings as serialized inspector fields. These are on/off switches
 * for effects such as emissive flow, dissolve and stone, sliders bounded by Range attributes, and
 * a flow UV space choice. Each public switch has a private counterpart, alongside private fields
 * for shaders, a material and a running flag.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class CharacterSelfShading : MonoBehaviour
{
    [SerializeField]
    public bool SelfEmissive;
    [SerializeField]
    public bool SelfEmissiveFlow;
    [SerializeField]
    public bool EnvReflective;
    [SerializeField]
    public bool RimLight;
    [SerializeField]
    public bool LightProbeSHLight;
    [SerializeField]
    public bool Overlay;
    [SerializeField]
    public bool AlphaTest;
    /// <summary>
    /// Range limits only the inspector slider, so values assigned from code are not clamped.
    /// </summary>
    [Range(0, 10)]
    public float DissolveScale;
    [SerializeField]
    public bool Dissolve;
    [SerializeField]
    public bool Stone;
    [Range(0, 1)]
    public float StoneGray;
    [Range(-1, 1)]
    public float StoneBright;
    /// <summary>
    /// StoneContrast starts at 1 within its 0–3 range, while the other sliders start at 0.
    /// </summary>
    [Range(0, 3)]
    public float StoneContrast = 1;
    [SerializeField]
    public eFLOWUVSPACE FlowUVSpace;

    private bool _selfEmissive;
    private bool _selfEmissiveFlow;
    private bool _envReflective;
    private bool _rimLight;
    private bool _lightProbeSHLight;
    private bool _overlay;
    private bool _alphaTest;
    private bool _dissolve;
    private bool _stone;

    private Shader _normalShader;
    private Shader _dissolveShader;
    private Shader _stoneShader;
    private Material _realSharedMaterial;
    private bool _isRunning;
    private eFLOWUVSPACE _flowUVSpace;

    public enum eFLOWUVSPACE
    {
        UVSPACE,
        OBJSPACE,
        SCREENSPACE
    }
}
