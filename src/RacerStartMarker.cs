/*
 * Draws aMesh as a half-transparent magenta gizmo at the marker's transform, and in play mode
 * calls GameManager.DebugInstantiate once at Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RacerStartMarker : MonoBehaviour {

    public Mesh aMesh;

    void OnEnable() {
    }

    void Start() {
        if(Application.isPlaying) GameManager.DebugInstantiate();
    }

    void OnDisable() {
    }
    
    void OnDrawGizmos() {
        if(aMesh == null) return;

        Gizmos.color = new Color(1f, 0f, 1f, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawMesh(aMesh);
    }
}
