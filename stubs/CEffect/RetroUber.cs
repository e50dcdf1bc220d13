// Stand-in for the CEffect.PostProcess RetroUber image effect (plain MonoBehaviour for the host; draws nothing; not the vendor's code).
using UnityEngine;

namespace CEffect.PostProcess
{
    public class RetroUber : MonoBehaviour
    {
    }
}
