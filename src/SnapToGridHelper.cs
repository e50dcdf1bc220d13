using UnityEngine;

///<summary> 
/// Helping object for snapping objects to a grid.
/// </summary>
public class SnapToGridHelper : MonoBehaviour {
}
