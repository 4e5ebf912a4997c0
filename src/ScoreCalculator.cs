/*
 * Scores each player's cards by counting them per type and awarding a fixed bonus for each type
 * whose count reaches its threshold. The bonus is scaled by the multiplier of that player's
 * registered leader skill. Leader skills are kept per player index and must be set before
 * Calculate to take effect.
 */
using System.Collections.Generic;
using Fensalix.BoardGame.Animals.Model;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal class ScoreCalculator : IControllableScoreCalculator
    {
        private enum CardType
        {
            Monkey,
            Insect,
            Mole,
            Falcon,
        }
        
        /// <summary>
        /// Keyed by player index. A later SetLeaderSkill for the same player replaces the earlier
        /// skill.
        /// </summary>
        private Dictionary<int, IScoreModifierLeaderSkill> m_LeaderSkills = new Dictionary<int, IScoreModifierLeaderSkill>();

        public void SetLeaderSkill(int playerIndex, IScoreModifierLeaderSkill leaderSkill)
        {
            m_LeaderSkills[playerIndex] = leaderSkill;
        }

        /// <summary>
        /// Players without a registered skill get 1, so their bonuses stay at the base values.
        /// </summary>
        private float GetScoreMultiplier(int playerIndex, int cardTypeIndex)
        {
            if (m_LeaderSkills.TryGetValue(playerIndex, out var leaderSkill))
            {
                return leaderSkill.GetCardScoreMultiplier(cardTypeIndex);
            }

            return 1f;
        }
        
        public ISituationScore Calculate(IReadOnlyList<IEnumerable<ICardModelMaster>> playerCardLists)
        {
            var playerScores = new PlayerScore[playerCardLists.Count];

            for (var i = 0; i < playerScores.Length; i++)
            {
                playerScores[i] = new PlayerScore();
            }

            for (var i = 0; i < playerCardLists.Count; i++)
            {
                // One slot per CardType. A card Type outside 0 to 3 throws
                // IndexOutOfRangeException.
                var typeCount = new int[4];
                foreach (var cardModel in playerCardLists[i])
                {
                    typeCount[cardModel.Type]++;
                }

                var point = 0;

                // Each type scores at most once: six Monkeys still give a single Monkey bonus. The
                // scaled value is truncated, e.g. 4 with multiplier 1.5 gives 6, and 6 with 1.2
                // gives 7.
                if (typeCount[(int)CardType.Monkey] >= 3)
                {
                    point += (int)(4 * GetScoreMultiplier(i, (int)CardType.Monkey));
                }

                if (typeCount[(int)CardType.Insect] >= 4)
                {
                    point += (int)(6 * GetScoreMultiplier(i, (int)CardType.Insect));
                }

                if (typeCount[(int)CardType.Mole] >= 5)
                {
                    point += (int)(8 * GetScoreMultiplier(i, (int)CardType.Mole));
                }

                if (typeCount[(int)CardType.Falcon] >= 7)
                {
                    point += (int)(14 * GetScoreMultiplier(i, (int)CardType.Falcon));
                }

                // BadgeCount is left at its default of 0.
                playerScores[i].Point = point;
            }

            return new SituationScore
            {
                PlayerScoreList = playerScores
            };
        }
        
        internal class PlayerScore : IPlayerScore
        {
            public PlayerScore()
            {
            }

            public int Point { get; set; }
            public int BadgeCount { get; set; }
        }

        internal class SituationScore : ISituationScore
        {
            public SituationScore()
            {
            }

            public IReadOnlyList<IPlayerScore> PlayerScoreList { get; set; }
        }
    }
}
