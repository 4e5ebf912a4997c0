/*
 * Shows a menu for picking one of a fixed list of leader skills, creating its view object from the
 * asset cache under the given parent. Enter first gives the skill list to the leader skills view
 * and then opens a list menu with one item per skill; Exit clears that list from the view before
 * the base exit runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.Asset;
using Cysharp.Threading.Tasks;
using HeavisideCreations;
using HeavisideCreations.UI.Menu;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal sealed class LeaderSkillSelectMenuPresenter : MenuPresenterNonObject
    {
        public LeaderSkillSelectMenuPresenter(ILeaderSkillsView leaderSkillsView, IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills, Transform parent) : base(parent)
        {
            m_LeaderSkillsView = leaderSkillsView;
            m_SelectableLeaderSkills = selectableLeaderSkills;
        }

        protected override GameObject InstantiateViewObject(Transform parent)
        {
            return ServiceLocator.Resolve<IAssetCache>().InstantiateMenuObject(@"BoardGame/Animals/LeaderSkillSelectMenu", parent);
        }

        public UniTask Enter(int initialFocusIndex, CancellationToken cancellationToken = default)
        {
            // Items are the positions 0..Count-1, so three skills give [0, 1, 2], one item per
            // skill in list order.
            var args = MenuArgsFactory.CreateListMenuArgs("Dummy", Enumerable.Range(0, m_SelectableLeaderSkills.Count).ToArray());
            m_LeaderSkillsView.SetSelectableLeaderSkills(m_SelectableLeaderSkills);
            return Enter(initialFocusIndex, true, args, cancellationToken);
        }

        public override UniTask Exit(CancellationToken cancellationToken = default)
        {
            m_LeaderSkillsView.SetSelectableLeaderSkills(null);
            return base.Exit(cancellationToken);
        }

        private readonly ILeaderSkillsView m_LeaderSkillsView;
        private readonly IReadOnlyList<ILeaderSkillMaster> m_SelectableLeaderSkills;
    }
}
