/*
 * Defines a reversible operation that can be undone and redone.
 */
namespace Lanmeno.Beltaro.Undo
{
    public interface IUndoRedo
    {
        void Redo();
        void Undo();
    }
}
