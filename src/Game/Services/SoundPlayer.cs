// Sounds only play: counted per id; a throttled sound plays at most once per ThrottleInterval.
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class SoundPlayer : ISoundPlayer
    {
        private const float ThrottleInterval = 0.1f;
        private readonly Dictionary<GameSoundID, float> _lastThrottled = new Dictionary<GameSoundID, float>();

        public Dictionary<GameSoundID, int> PlayCounts { get; } = new Dictionary<GameSoundID, int>();

        public void PlaySFXSound(GameSoundID soundID)
        {
            PlayCounts.TryGetValue(soundID, out var count);
            PlayCounts[soundID] = count + 1;
        }

        public void PlayThrottledSFXSound(GameSoundID soundID)
        {
            // Time.time is scaled game time. With the 0.1 s interval, a sound played at 1.00 is
            // dropped at 1.05 and plays again at 1.10; dropped calls don't move the timestamp, so
            // a call every frame still plays roughly once per 0.1 s.
            if (_lastThrottled.TryGetValue(soundID, out var last) && Time.time - last < ThrottleInterval)
            {
                return;
            }
            _lastThrottled[soundID] = Time.time;
            PlaySFXSound(soundID);
        }
    }
}
