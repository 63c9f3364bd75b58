// Stand-in for UnityEngine.UI.
namespace UnityEngine.UI
{
    internal static class Namespace { }
}
