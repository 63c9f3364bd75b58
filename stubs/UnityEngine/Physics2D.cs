// Stand-in for Physics2D.
namespace UnityEngine
{
    public static class Physics2D
    {
        internal static void Step() { }
    }
}
