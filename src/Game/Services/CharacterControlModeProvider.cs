// Whether the hero is controlled in twin-stick mode; set by the host.
namespace NORDEVEX
{
    public class CharacterControlModeProvider : ICharacterControlModeProvider
    {
        public bool IsTwinStickMode { get; set; }
    }
}
