/*
 * Interface requiring a Resolve and an UnResolve method, both taking no parameters and returning
 * nothing.
 */
namespace NORDEVEX
{
    public interface IDynamicResolveSystem
    {
        void UnResolve();
        void Resolve();
    }
}
