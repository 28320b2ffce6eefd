using UnityEngine;

public class GrowingBranch : MonoBehaviour
{
    private float m_visualRange;
    public float m_growSpeed = 0.1f;

	// Use this for initialization
	void Start ()
    {
        m_visualRange = 0;
	}
	
	// Update is called once per frame
	void Update ()
    {
        m_visualRange += m_growSpeed * Time.deltaTime;
        // Clamped so the branch stops growing once fully visible.
        if (m_visualRange > 1) m_visualRange = 1;
        renderer.material.SetFloat("_AlphaReduce", 1 - m_visualRange);
        // On the first frames m_visualRange is tiny, so this scale is very large; at exactly zero
        // it is infinite.
        renderer.material.SetFloat("_RangeScale", 1 / m_visualRange);
	}
}
