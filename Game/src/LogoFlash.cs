/*
 * Sweeps a shader _Offset value on the shared material. The offset grows by _Speed per second
 * until it passes ±1, then resets to 0 and waits _Interval seconds. With _IsLimit set, each
 * finished sweep uses up one of _LimitCount, and once none remain the value stays at _StartOffset.
 */
using UnityEngine;

/// <summary>
/// LogoFlash.cs
/// </summary>
public class LogoFlash : MonoBehaviour
{
    public bool _IsLimit = false;
    public int _LimitCount = 5;
    public float _Interval = 0f;
    public float _StartOffset = 0f;
    public float _Speed = 0.5f;
    private float _Offset = 0;
    private float _Wait = 0;
    

    // Update is called once per frame
    void Update()
    {
        if (_IsLimit && _LimitCount < 1)
        {
            renderer.sharedMaterial.SetFloat("_Offset", _StartOffset + _Offset);
            return;
        }

        if (_Wait > 0)
        {
            _Wait -= Time.deltaTime;
        }
        else
        {
            _Offset += _Speed * Time.deltaTime;
            if (_Offset > 1 || _Offset < -1)
            {
                _Offset = 0;
                _Wait = _Interval;
                if (_IsLimit)
                    _LimitCount--;
            }
        }
       
        renderer.sharedMaterial.SetFloat("_Offset", _StartOffset + _Offset);
    }
}
