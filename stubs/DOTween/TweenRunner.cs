// Part of the DOTween replacement: runs the tweens on the player loop.
namespace DG.Tweening
{
    internal static class TweenRunner
    {
        internal static void Tick(float deltaTime) { }
        internal static void Clear() { }
    }
}
