// Floating power-up texts only show.
namespace NORDEVEX
{
    /// <summary>
    /// Keeps no state; SpawnPowerUpText returns at once for any value or stat id.
    /// </summary>
    public class DamageNumberProvider : IDamageNumberProvider
    {
        public void SpawnPowerUpText(float value, PowerUpStatID statID)
        {
        }
    }
}
