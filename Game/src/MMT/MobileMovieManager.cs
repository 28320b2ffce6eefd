/*
 * Keeps a static reference to the live component and, while it is enabled, issues the plugin event
 * EVENTS.ANDROID_MOVIEEVENT_RENDER once per frame after rendering ends.
 */
using UnityEngine;
using System.Collections;

namespace MMT
{
    public class MobileMovieManager : MonoBehaviour
    {
        public static MobileMovieManager Instance;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Instance = null;
        }
        
        void OnEnable()
        {
            // Started by name so that StopCoroutine with the same name in OnDisable can stop it.
            StartCoroutine("DecodeCoroutine");
        }

        void OnDisable()
        {
            StopCoroutine("DecodeCoroutine");
        }

        IEnumerator DecodeCoroutine()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                GL.IssuePluginEvent((int)EVENTS.ANDROID_MOVIEEVENT_RENDER);
            }
        }
    }
}
