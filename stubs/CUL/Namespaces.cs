// Stand-in for the CUL library's namespaces that src imports without using a type from them.
namespace CUL.EntityInfo
{
    // Exists so that `using CUL.EntityInfo;` (CoinUIController.cs) finds the namespace.
    internal static class NamespaceMarker { }
}

namespace CUL.UI.CanvasFitter
{
    // Exists so that `using CUL.UI.CanvasFitter;` (CoinUIController.cs) finds the namespace.
    internal static class NamespaceMarker { }
}
