/*
 * Scores are computed by handing the pluggable IScoreCalculator one list of card masters per
 * player, in seat order, and reading back one score per list. The final result counts only each
 * stock, while the progressing score also counts one chosen player's hand.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fensalix.BoardGame.Animals.Model
{
    public interface IScoreCalculator
    {
        /// <summary>One score per card list, in the same order.</summary>
        ISituationScore Calculate(IReadOnlyList<IEnumerable<ICardModelMaster>> playerCardLists);
    }

    public interface ISituationScore
    {
        IReadOnlyList<IPlayerScore> PlayerScoreList { get; }
    }

    public interface IPlayerScore
    {
        int Point { get; }
        int BadgeCount { get; }
    }

    public static class SituationModelScoreExtensions
    {
        /// <summary>各プレイヤーの獲得札のスコア</summary>
        public static ISituationScore CalculateResult(this ISituationModel model)
        {
            return model.ScoreCalculator.Calculate(model.PlayerList.Select(player => player.StockList.Select(card => card.Master)).ToList());
        }

        /// <summary>獲得札のスコア。playerIndex のプレイヤーは手札も含める</summary>
        public static ISituationScore CalculateProgressingScore(this ISituationModel model, int playerIndex = 0)
        {
            // With playerIndex 1, player 0 is scored on stock only and player 1 on stock plus
            // hand; an index that matches no seat counts no hand at all.
            return model.ScoreCalculator.Calculate(model.PlayerList.Select((player, index) =>
                (index == playerIndex ? player.StockList.Concat(player.HandList) : player.StockList).Select(card => card.Master)).ToList());
        }
    }
}
