using System.Collections.Generic;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Cysharp.Threading.Tasks;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// 入力を非同期で判断するクラスです。
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// リーダースキル選択をします
        /// </summary>
        UniTask<ILeaderSkillMaster> DetermineLeaderSkill(
            IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// プレイヤー行動を決定します。
        /// </summary>
        UniTask<IExecutablePlayerAction> DetermineInputAsync(ISituationModel situation, ITurn turn, CancellationToken cancellationToken = default);
    }
}
