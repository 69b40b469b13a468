// Stand-in for DynamicBone, the third-party engine component that swings hair and cloth bones.
// It keeps its settings; there is no physics simulation here.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public float m_Damping = 0.1f;
    public float m_Elasticity = 0.1f;
}
