/*
 * Hands out a new ScoreCalculator on each call, exposed only through its interface.
 */
namespace Fensalix.BoardGame.Animals.Controller
{
    public static class ScoreCalculatorFactory
    {
        public static IControllableScoreCalculator GetScoreCalculator()
        {
            return new ScoreCalculator();
        }
    }
}
