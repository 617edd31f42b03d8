/*
 * Kinds of message the worker raises: progress, start, end, cancel and errors.
 */
namespace MetroLightKit.ConvertSvg
{
    public enum TypeMessage
    {
        Information,
        Start,
        End,
        EndError,
        Cancel,
       Error
    }
}
