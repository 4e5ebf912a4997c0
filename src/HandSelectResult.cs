/*
 * Names hand-selection outcomes as ints: negative values for pass and change-all.
 */
namespace Fensalix.BoardGame.Animals.Controller
{
    internal enum HandSelectResult
    {
        Pass = -2,
        ChangeAll = -1,
        HandDecide = 0,
    }
}
