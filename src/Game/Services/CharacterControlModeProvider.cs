// Whether the hero is controlled in twin-stick mode: never.
namespace NORDEVEX
{
    public class CharacterControlModeProvider : ICharacterControlModeProvider
    {
        /// <summary>
        /// A constant false; nothing here ever switches it on.
        /// </summary>
        public bool IsTwinStickMode => false;
    }
}
