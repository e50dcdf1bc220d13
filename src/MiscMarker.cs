/*
 * Editor-placed placeholder for a map node. On Start it instantiates the controller's MiscControl
 * prefab under the marker's parent, copies its anchors and local position, passes its settings to
 * Init, and destroys itself. Gizmos draw a file or talk icon in the scene view.
 */
using UnityEngine;

public class MiscMarker : MonoBehaviour
{
    public GalaxyUIController galaxyUIController;
    public MiscControl.ControlType controlType;
    public int id;

    [Header("Talk specific")]
    [Tooltip("Display as a rogue talk node.")]
    public bool rogueTalk;
    public bool finalFile;

    [Header("File specific")]
    public int parentChallenge = -1;

    void Start ()
    {
        GameObject go = Instantiate(galaxyUIController.miscControlRef);
        RectTransform thisTransform = this.GetComponent<RectTransform>();
        RectTransform newTransform = go.GetComponent<RectTransform>();
        

        newTransform.SetParent(thisTransform.parent);
        newTransform.localScale = Vector3.one;
        newTransform.localRotation = Quaternion.identity;
        newTransform.anchorMin = thisTransform.anchorMin;
        newTransform.anchorMax = thisTransform.anchorMax;
        // Set after the anchors, so the spawned node lands at the marker's local position.
        newTransform.localPosition = thisTransform.localPosition;

        MiscControl control = go.GetComponent<MiscControl>();
        control.Init(galaxyUIController, controlType, id, rogueTalk, parentChallenge, finalFile);

        // Destroyed after Init, so only the spawned control stays in the hierarchy.
        Destroy(this.gameObject);
    }

    void OnDrawGizmos()
    {
        if (controlType == MiscControl.ControlType.FileNode)
            Gizmos.DrawIcon(transform.position, "FileMarker.psd");
        else
            Gizmos.DrawIcon(transform.position, "TalkMarker.psd");
    }
}
