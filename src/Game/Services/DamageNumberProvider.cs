// Floating power-up texts only show: recorded.
using System.Collections.Generic;

namespace NORDEVEX
{
    public class DamageNumberProvider : IDamageNumberProvider
    {
        public List<(float value, PowerUpStatID statID)> PowerUpTexts { get; } = new List<(float value, PowerUpStatID statID)>();

        public void SpawnPowerUpText(float value, PowerUpStatID statID)
        {
            PowerUpTexts.Add((value, statID));
        }
    }
}
