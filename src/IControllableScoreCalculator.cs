using Fensalix.BoardGame.Animals.Model;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// ScoreCalculatorLeaderSkillCollectionにSetLeaderSkillを追加したもの。
    /// </summary>
    public interface IControllableScoreCalculator : IScoreCalculator
    {
        /// <summary>
        /// リーダースキルをセットする。
        /// 事前にIReadOnlyList <IScoreModifierLeaderSkill> AppliableLeaderSkillsをセットする必要あり。
        /// </summary>
        void SetLeaderSkill(int playerIndex, IScoreModifierLeaderSkill leaderSkill);
    }
}
