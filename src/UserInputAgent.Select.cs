/*
 * Drives the user's two-step card choice: a hand menu first, then a field menu for the chosen hand
 * slot. The hand menu is created on the first select and stays open underneath, so coming back
 * from the field menu only restores its highlight. Each menu is instantiated through the
 * IAssetCache service and gets a presenter component. Its focus, result, decide and cancel streams
 * are bound to the menu object's lifetime. Slot choices go through Turn before they lead anywhere.
 */
using System;
using System.Linq;
using Fensalix.Asset;
using Cysharp.Threading.Tasks;
using HeavisideCreations;
using HeavisideCreations.UI.Menu;
using UniRx;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal partial class UserInputAgent
    {
        /// <summary>手札選択開始</summary>
        private void StartHandSelect(bool isFirstSelect)
        {
            ReflectIsHandCardSelectable();

            // 場札選択から戻った時は開いたままの手札メニューの選択を再表示する
            if (!isFirstSelect)
            {
                SetSelectedHandIndex(m_HandSelectMenu.FocusIndex);
                return;
            }

            m_HandSelectMenu = ServiceLocator.Resolve<IAssetCache>().InstantiateMenuObject(@"BoardGame/Animals/HandSelectMenu", MenuParent)
                .AddComponent<UserHandSelectMenuPresenter>();
            m_HandSelectMenu.IsPassEnabled = Turn.IsPassEnabled;
            // AddTo disposes these subscriptions when the menu's GameObject is destroyed, so a
            // destroyed menu leaves no handlers behind.
            m_HandSelectMenu.FocusChanged.Subscribe(SetSelectedHandIndex).AddTo(m_HandSelectMenu);
            m_HandSelectMenu.Result.Subscribe(OnHandSelectResulted).AddTo(m_HandSelectMenu);

            // The highlight is set to slot 0 before Enter also starts at slot 0, so the shown
            // selection matches the menu's first focus.
            SetSelectedHandIndex(0);
            m_HandSelectMenu.Enter(0, false, CreateSlotMenuArgs("Hand", SituationModel.PlayerList[PlayerIndex].HandList.Count)).Forget();
        }

        /// <summary>場札選択開始</summary>
        private void StartFieldSelect(int handIndex)
        {
            // 選択できない手札では場札選択に進まない
            if (!Turn.GetIsHandSlotSelectable(handIndex)) return;

            var menu = ServiceLocator.Resolve<IAssetCache>().InstantiateMenuObject(@"BoardGame/Animals/FieldCardSelectMenu", MenuParent)
                .AddComponent<MenuPresenterComponent>();
            // handIndex is captured here, so focus and decide on this field menu always refer to
            // the hand slot that opened it.
            menu.FocusChanged.Subscribe(fieldIndex => SetSelectedFieldIndex(handIndex, fieldIndex)).AddTo(menu);
            menu.Decided.Subscribe(fieldIndex =>
            {
                // Deciding on an unselectable field slot does nothing here.
                if (Turn.GetIsFieldSlotSelectable(fieldIndex))
                {
                    OnFieldSelectDecided(handIndex, fieldIndex);
                }
            }).AddTo(menu);
            menu.Cancelled.Subscribe(_ => OnFieldSelectCancelled()).AddTo(menu);
            m_FieldCardSelectMenu = menu;

            ReflectIsFieldCardSelectable();
            SetSelectedFieldIndex(handIndex, 0);
            menu.Enter(0, false, CreateSlotMenuArgs("Field", SituationModel.Field.CardList.Count)).Forget();
        }

        private static MenuArgs CreateSlotMenuArgs(string name, int slotCount)
        {
            // The menu items are the slot numbers 0 to slotCount - 1; with four field cards they
            // are 0, 1, 2 and 3.
            return MenuArgsFactory.CreateListMenuArgs(name, Enumerable.Range(0, slotCount).ToArray());
        }
    }
}
