// Keeps the systems' non-auto-killed tweens and kills those finished when a tween is added.
using System.Collections.Generic;
using DG.Tweening;

namespace NORDEVEX
{
    public class DOTweenECSCleaner : IDOTweenECSCleaner
    {
        private readonly List<Tween> _tweens = new List<Tween>();

        public void AddCleanDoTween(Tween tween)
        {
            _tweens.RemoveAll(t =>
            {
                if (t.IsPlaying())
                {
                    return false;
                }
                t.Kill();
                return true;
            });
            _tweens.Add(tween);
        }
    }
}
