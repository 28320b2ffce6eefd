/*
 * Keeps the EMISSIVE_FLOW_ON shader keyword on this object's renderer material in step with the
 * _EmissiveFlow checkbox. Start copies the checkbox into a private mirror and applies it once. In
 * the editor outside game runtime, Update applies it again only when the checkbox no longer
 * matches the mirror.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterMaterialController : MonoBehaviour
{

    public bool _EmissiveFlow;
    private bool _IsEmissiveFlow = false;
    
    // Use this for initialization
    void Start()
    {
        _IsEmissiveFlow = _EmissiveFlow;
        UpdateMaterial();
    }

    void Update()
    {
        if(Application.isEditor && ShaderUtils.ShaderRuntime.inGameRuntime == false && _IsEmissiveFlow != _EmissiveFlow)
        { 
            _IsEmissiveFlow = _EmissiveFlow;
            
            UpdateMaterial();
        }
    }

    void UpdateMaterial()
    {
        if(!gameObject.renderer)
            return;

        if (Application.isEditor)
        {
            if (ShaderUtils.ShaderRuntime.inGameRuntime)
            {
                // At game runtime the editor uses renderer.material, which is a per-renderer
                // instance, so the material asset is left alone. Outside game runtime,
                // sharedMaterial edits the asset itself.
                if (gameObject.renderer.material)
                    UpdateKeyWord(gameObject.renderer.material);
            }
            else
            {
                if (gameObject.renderer.sharedMaterial)
                    UpdateKeyWord(gameObject.renderer.sharedMaterial);
            }
        }
        else
        {
           
            if (gameObject.renderer.material)
            {
               UpdateKeyWord(gameObject.renderer.material);
            }
        }
    }

    private void UpdateKeyWord(Material m)
    {
       if(_IsEmissiveFlow)
           m.EnableKeyword("EMISSIVE_FLOW_ON");
       else
           m.DisableKeyword("EMISSIVE_FLOW_ON");
    }
}
