/*
 * Enables or disables a GameObject, or only its listed behaviours, in Awake depending on whether
 * the platform quality reaches a minimum level.
 */
using UnityEngine;

public class QualityDependency : MonoBehaviour
{
    [SerializeField]
    private PlatformQualityLevel m_minumumQualityRequirement;

    [SerializeField]
    private MonoBehaviour[] m_dependentBehaviours;

    [SerializeField]
    private bool m_disableEntireGameObject = true;

    void Awake()
    {
        // Relies on enum order, so higher levels meet lower requirements.
        bool qualityMet = m_minumumQualityRequirement <= MonoSingleton<PlatformQualityManager>.Instance.CurrentPlatformQuality;

        // Toggling the whole object ignores the behaviour list.
        if (m_disableEntireGameObject == true)
        {
            gameObject.SetActive(qualityMet);
        }
        else if (m_dependentBehaviours != null && m_dependentBehaviours.Length > 0)
        {
            for (int i = 0; i < m_dependentBehaviours.Length; ++i)
            {
                m_dependentBehaviours[i].enabled = qualityMet;
            }
        }
    }
}
