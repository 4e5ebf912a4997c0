using System;
using System.Collections.Generic;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// <see cref="ISituationController"/> の生成時に使用する情報。
    /// </summary>
    public sealed class SituationControllerArgs
    {
        /// <summary>
        /// 思い出補正ID（0～）
        /// </summary>
        public int RecollectionId { get; set; }

        /// <summary>
        /// When true, the turn factory builds tutorial turns.
        /// </summary>
        public bool IsTutorial { get; set; }

        /// <summary>
        /// ゲーム ID（0～）
        /// </summary>
        public int GameCount { get; set; }

        /// <summary>
        /// ラウンド数 ID (0~)
        /// </summary>
        public int RoundCount { get; set; }

        /// <summary>
        /// デッキの山札情報。<see cref="IPlayer.HandCardIndexes"/>に記載された情報は使用されません。
        /// </summary>
        /// <seealso cref="SituationModelFactory.CreateModelWithoutRandomizingDeck"/>
        public IEnumerable<ICardModelMaster> DeckCards { get; set; }

        /// <summary>
        /// スコア計算クラス
        /// ゲーム開始時null。<see cref="PlayerAgents"/>、<see cref="SelectableLeaderSkills"/>取得後に動的に生成する必要がある
        /// </summary>
        public IControllableScoreCalculator ScoreCalculator { get; set; }

        /// <summary>
        /// プレイヤー行動取得クラス。
        /// <see cref="IEnumerable{T}.Count()"/> = 2 でない場合、 <see cref="ISituationController"/> のインスタンス生成に失敗します。
        /// </summary>
        public IReadOnlyList<IAgent> PlayerAgents { get; set; }

        /// <summary>
        /// Offered to each agent's DetermineLeaderSkill; the score calculator can only be built
        /// after this list and the agents are known.
        /// </summary>
        public IReadOnlyList<ILeaderSkillMaster> SelectableLeaderSkills { get; set; }

        /// <summary>
        /// <see cref="ILeaderSkillMaster"/> を元に <see cref="HeavisideCreations.Sts.IViewModel"/> を生成して返します。
        /// 不変
        /// </summary>
        public Func<ILeaderSkillMaster, HeavisideCreations.Sts.IViewModel> GetLeaderSkillViewModel { get; set; }

        /// <summary>
        /// ゲーム画面コンポーネント。
        /// </summary>
        public ISituationView SituationView { get; set; }

        /// <summary>
        /// カードアニメーションコンポーネント
        /// </summary>
        public ICardAnimatorCollection CardAnimatorCollection { get; set; }

        /// <summary>
        /// Passed as is to the talk side.
        /// </summary>
        public int TalkSituationIndex { get; set; }
    }

    /// <summary>
    /// 状況進行クラスを生成します。
    /// </summary>
    public static class SituationControllerFactory
    {
        /// <summary>
        /// <see cref="ISituationController"/> のインスタンスを作成して返します。
        /// </summary>
        public static ISituationController CreateController(SituationControllerArgs args)
        {
            // Fails when PlayerAgents does not hold exactly two entries.
            return new SituationController(args);
        }
    }
}
