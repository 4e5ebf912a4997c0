/*
 * Leader skills are marker interfaces under ILeaderSkillMaster: the score-modifier kind gives a
 * multiplier for each card type, and the extra-turn kind carries no data, so code tells them apart
 * by type.
 */
namespace Fensalix.BoardGame.Animals.Model
{
    /// <summary>リーダースキルのマスター情報。</summary>
    public interface ILeaderSkillMaster
    {
    }

    /// <summary>カードの種類ごとに得点を倍にするスキル。</summary>
    public interface IScoreModifierLeaderSkill : ILeaderSkillMaster
    {
        float GetCardScoreMultiplier(int cardType);
    }

    /// <summary>最終ラウンドに追加ターンを得るスキル。</summary>
    public interface IExtraTurnLeaderSkill : ILeaderSkillMaster
    {
    }

    /// <summary>Multiplies the bonus of one card type; every other type keeps 1.</summary>
    public sealed class ScoreModifierLeaderSkillMaster : IScoreModifierLeaderSkill
    {
        private readonly int m_CardType;
        private readonly float m_Multiplier;

        public ScoreModifierLeaderSkillMaster(int cardType, float multiplier)
        {
            m_CardType = cardType;
            m_Multiplier = multiplier;
        }

        /// <summary>
        /// Only an exact type match counts: a skill made with (3, 1.2f) returns 1.2 for type 3 and
        /// 1 for types 0, 1 and 2.
        /// </summary>
        public float GetCardScoreMultiplier(int cardType) => cardType == m_CardType ? m_Multiplier : 1f;
    }

    public sealed class ExtraTurnLeaderSkillMaster : IExtraTurnLeaderSkill
    {
    }
}
