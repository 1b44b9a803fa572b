// Keeps the systems' non-auto-killed tweens: kills those finished when a tween is added, and all on Clean.
using System.Collections.Generic;
using DG.Tweening;

namespace NORDEVEX
{
    public class DOTweenECSCleaner : IDOTweenECSCleaner
    {
        public List<Tween> Tweens { get; } = new List<Tween>();

        public void AddCleanDoTween(Tween tween)
        {
            Tweens.RemoveAll(t =>
            {
                if (t.IsPlaying())
                {
                    return false;
                }
                t.Kill();
                return true;
            });
            Tweens.Add(tween);
        }

        public void Clean()
        {
            foreach (var tween in Tweens)
            {
                tween.Kill();
            }
            Tweens.Clear();
        }
    }
}
