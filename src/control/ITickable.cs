/*
 * A one-method contract, TickUpdate, for objects that a caller advances step by step.
 */
namespace meldenex.control
{
    public interface ITickable
    {
        void TickUpdate();
    }
}
