/*
 * A contract for a change that can be applied and later undone.
 */
namespace WindowsGame1
{
    public abstract class ReversibleAction
    {
        public abstract void EffectuateChanges();

        public abstract void ReverseChanges();
    }
}
