// No member of IBreakablePlotter is called in this part.
namespace NORDEVEX
{
    public class BreakablePlotter : IBreakablePlotter
    {
    }
}
