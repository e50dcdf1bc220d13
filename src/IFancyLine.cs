// The game's own IFancyLine, re-created from its callers in src/ (not the original source).
using UnityEngine;

// A galaxy-map node that FancyLines links (ChallengeControl, MiscControl): a segment fades in once
// both ends are ready to render, and takes their new positions whenever either end has moved.
public interface IFancyLine
{
    bool fancyRenderReady { get; }
    bool fancyRefreshRequired { get; }
    Vector3 fancyRenderPos { get; }
}
