/*
 * Carries everything one turn needs: the model the action changes, the talk context it updates,
 * the agent that chooses the action, the zero-based turn and player indexes, and the card and
 * score views that show the result.
 */
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// ターンに必要な情報です。
    /// </summary>
    internal sealed class TurnArgs
    {
        public IControllableSituationModel Model { get; set; }

        public TopicConditionContext TopicContext { get; set; }

        public bool IsTutorial { get; set; }

        /// <summary>
        /// 0始まり。
        /// </summary>
        public int TurnIndex { get; set; }

        /// <summary>
        /// 0始まり。
        /// </summary>
        public int PlayerIndex { get; set; }

        public IAgent PlayerAgent { get; set; }

        public ISituationCardView SituationCardView { get; set; }

        public ISituationScoreView SituationScoreView { get; set; }
    }
}
