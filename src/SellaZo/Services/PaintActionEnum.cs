/*
 * Paint action kinds with explicit values: None 0, PaintAction 1, UndoAction 2.
 */
namespace SellaZo.Services
{
    public enum PaintActionEnum
    {
        None                = 0,
        PaintAction         = 1,
        UndoAction          = 2
    }
}
