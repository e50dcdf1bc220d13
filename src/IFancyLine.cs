// The game's own IFancyLine, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// A galaxy-map node that FancyLines can link to.
/// </summary>
public interface IFancyLine
{
    bool fancyRenderReady { get; }
    bool fancyRefreshRequired { get; }
    Vector3 fancyRenderPos { get; }
}
