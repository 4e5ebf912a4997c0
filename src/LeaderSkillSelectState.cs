/*
 * Asks one player's agent to pick a leader skill from the offered list, stores the pick in
 * SelectedLeaderSkill and reports it, with the player index, through the callback. The state runs
 * a single async step, so the property is set only once that step has completed. RoundState reads
 * it afterwards to take the pick out of the list the next player sees.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fensalix.BoardGame.Animals.Model;
using HeavisideCreations.StateMachine;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// リーダースキル選択用のステートマシン単位クラス。1プレイヤーにつき一つ。
    /// </summary>
    internal sealed class LeaderSkillSelectState : StateMachineBase
    {
        private readonly int m_PlayerIndex;
        private readonly IAgent m_Agent;
        private readonly IReadOnlyList<ILeaderSkillMaster> m_SelectableLeaderSkills;
        private readonly Action<int, ILeaderSkillMaster> m_DecideLeaderSkillCallback;

        public ILeaderSkillMaster SelectedLeaderSkill { get; private set; }

        public LeaderSkillSelectState(
            int playerIndex,
            IAgent agent,
            IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills,
            Action<int, ILeaderSkillMaster> decideLeaderSkillCallback)
        {
            m_PlayerIndex = playerIndex;
            m_Agent = agent;
            m_SelectableLeaderSkills = selectableLeaderSkills;
            m_DecideLeaderSkillCallback = decideLeaderSkillCallback;
        }

        protected override IEnumerable<IState> GetStateEnumerable()
        {
            yield return new AsyncState(InputAsync);
        }

        /// <summary>
        /// The agent's answer is stored and forwarded without a check, so a null or off-list result
        /// reaches the callback as it is.
        /// </summary>
        private async UniTask InputAsync(CancellationToken token)
        {
            var leaderSkill = await m_Agent.DetermineLeaderSkill(m_SelectableLeaderSkills, token);
            SelectedLeaderSkill = leaderSkill;
            m_DecideLeaderSkillCallback(m_PlayerIndex, SelectedLeaderSkill);
        }
    }
}
