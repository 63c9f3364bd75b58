// Stand-in for DOTween Pro's DOTweenAnimation component and its base ABSAnimationComponent: an
// animation set up in the editor; here always a short punch of its transform's scale.
using UnityEngine;

namespace DG.Tweening
{
    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        public abstract void DORestart();
    }

    public class DOTweenAnimation : ABSAnimationComponent
    {
        public string id = "";
        const float Strength = 0.2f, Duration = 0.3f;
        const int Vibrato = 2;
        Vector3 baseScale;
        bool hasBase;

        /// <summary>Plays the punch from the start, around the scale it had when first played.</summary>
        public override void DORestart()
        {
            if (!hasBase) { baseScale = transform.localScale; hasBase = true; }
            int restarted = 0;
            foreach (var t in TweenRunner.Matching(transform))
                if (t.id == id) { t.RestartNow(true, -1); restarted++; }
            if (restarted > 0) return;
            var tr = transform;
            var tween = ShortcutExtensions.Punch(tr, () => baseScale, v => tr.localScale = v, Vector3.one * Strength, Duration, Vibrato, 1);
            TweenRunner.Play(tween).SetId(id);
        }
    }
}
