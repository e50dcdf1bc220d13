/*
 * Extension helpers that search and list a transform's children and replace single components of
 * positions, vectors and colours, plus two coroutines that do nothing until driven by
 * StartCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Extensions {

    /// <summary> Finds inside a transform's hierarchy a transform with the specified name.
    /// </summary>
	public static Transform FindInHierarchy(this Transform target, string name) {
        // Depth-first: the target itself is checked before its children, so the first match in
        // child order wins, and null comes back if nothing matches.
        if (target.name == name) { return target; }
        for (int i = 0; i < target.childCount; ++i) {
            Transform child = FindInHierarchy(target.GetChild(i), name);
            if (child != null)
                return child;
        }
        return null;
    }

    public static Transform[] GetChildren(this Transform target) {
        Transform[] children = new Transform[target.childCount];
        for (int i = 0; i < children.Length; ++i)
            children[i] = target.GetChild(i);
        return children;
    }

    public static void SetX(this Transform target, float x) {
        // Position is in world space and its components can't be assigned one by one, so a whole
        // new vector is built that keeps the other two axes.
        target.transform.position = new Vector3(x, target.transform.position.y, target.transform.position.z);
    }
    public static void SetY(this Transform target, float y) {
        target.transform.position = new Vector3(target.transform.position.x, y, target.transform.position.z);
    }
    public static void SetZ(this Transform target, float z) {
        target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, z);
    }

    /// <summary>
    /// Returns a new vector and leaves the original value as it was.
    /// </summary>
    public static Vector3 OverrideX(this Vector3 target, float x) {
        return new Vector3(x, target.y, target.z);
    }
    public static Vector3 OverrideY(this Vector3 target, float y) {
        return new Vector3(target.x, y, target.z);
    }
    public static Vector3 OverrideZ(this Vector3 target, float z) {
        return new Vector3(target.x, target.y, z);
    }

    public static Color OverrideAlpha(this Color target, float a) {
        return new Color(target.r, target.g, target.b, a);
    }

    public static IEnumerator WaitForLeanTween(this int id) {
        // Yields one frame at a time until LeanTween reports the id as no longer tweening.
        while (LeanTween.isTweening(id)) {
            yield return null;
        }
    }

    // Perform an action at the end of the current frame. Used predominately for calling any final reset actions.
    public static IEnumerator InvokeActionOnEndOfFrame(Action action) {
        // Runs the action only after rendering finishes for this frame.
        yield return new WaitForEndOfFrame();
        action();
    }
}
