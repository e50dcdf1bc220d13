// Stand-in for the iOS store-review plugin's NativeReviewRequest (plain re-implementation for the host; not the vendor's code).
using UnityEngine;

public static class NativeReviewRequest
{
    public static void RequestReview()
    {
        Debug.Log("GameServices: iOS review request (nothing shown)");
    }
}
