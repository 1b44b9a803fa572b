// Whether the hero is controlled in twin-stick mode: never in this part.
namespace NORDEVEX
{
    public class CharacterControlModeProvider : ICharacterControlModeProvider
    {
        public bool IsTwinStickMode => false;
    }
}
