// Stand-in for the FastMobileBloom image effect (plain MonoBehaviour for the host; draws nothing; not the vendor's code).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class FastMobileBloom : MonoBehaviour
    {
    }
}
