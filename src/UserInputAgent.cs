/*
 * Turns a human player's menu input into game actions. DetermineInputAsync stores the situation
 * and turn, opens hand selection and suspends on an AsyncSubject. A pass completes the subject at
 * once, while a chosen hand index opens field selection; cancelling that returns to hand
 * selection, and deciding it reports a card swap. Determine is the single exit: it restores card
 * highlights, disposes subscriptions, hides instructions, closes the hand menu, completes the
 * subject and moves the camera to the result view. Leader-skill choice runs separately, through
 * its own menu and subject.
 */
using System;
using System.Collections.Generic;
using HeavisideCreations;
using HeavisideCreations.UI.KeyHelp;
using HeavisideCreations.UI.Menu;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.UI.Instruction;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.UI;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal partial class UserInputAgent : IAgent
    {
        /// <summary>プレイヤーインデックス</summary>
        private int PlayerIndex { get; }
        
        /// <summary>メニュー表示するための親</summary>
        private Transform MenuParent { get; }

        /// <summary>ゲーム状況モデル</summary>
        private ISituationModel SituationModel { get; set; }
        /// <summary>ターン情報</summary>
        private ITurn Turn { get; set; }

        /// <summary>表示するためのビュー</summary>
        private ISituationView SituationView { get; }
        
        /// <summary>
        /// Shows the description and key help for the current step; it is anchored to the selected
        /// card's instruction locator.
        /// </summary>
        private IInstructionView InstructionView { get; }
        
        private ICamera Camera { get; }
        /// <summary>
        /// Offset passed to the camera change made after each decision.
        /// </summary>
        private Vector3 CameraOffset { get; }

        /// <summary>非同期決定結果通知</summary>
        private AsyncSubject<IExecutablePlayerAction> m_ResultSubject;
        /// <summary>リーダースキル決定非同期通知</summary>
        private AsyncSubject<ILeaderSkillMaster> m_LeaderSkillResultSubject;
        
        /// <summary>
        /// Shared by the leader-skill menu and the turn subscriptions, so Determine's Clear also
        /// disposes anything the leader-skill menu added.
        /// </summary>
        private CompositeDisposable m_Disposable = new CompositeDisposable();
        
        /// <summary>手札選択メニュー</summary>
        private UserHandSelectMenuPresenter m_HandSelectMenu;
        
        /// <summary>場札選択メニュー</summary>
        private IMenuPresenter m_FieldCardSelectMenu;

        public UserInputAgent(int playerIndex, Transform menuParent, ISituationView situationView, Vector3 cameraOffset, IInstructionView instructionView)
        {
            PlayerIndex = playerIndex;
            MenuParent = menuParent;
            SituationView = situationView;
            // Resolved once here and reused for the camera change after every decision.
            Camera = ServiceLocator.Resolve<ICamera>();
            CameraOffset = cameraOffset;
            InstructionView = instructionView;
        }
        
        public async UniTask<ILeaderSkillMaster> DetermineLeaderSkill(IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills, System.Threading.CancellationToken cancellationToken = default)
        {
            // Created before the menu opens, so the Decided handler finds it in place.
            m_LeaderSkillResultSubject = new AsyncSubject<ILeaderSkillMaster>();

            StartLeaderSkillSelect(selectableLeaderSkills);
            
            return await m_LeaderSkillResultSubject;
        }

        public async UniTask<IExecutablePlayerAction> DetermineInputAsync(ISituationModel situation, ITurn turn, System.Threading.CancellationToken cancellationToken = default)
        {
            SituationModel = situation;
            Turn = turn;

            m_ResultSubject = new AsyncSubject<IExecutablePlayerAction>();

            // Passes true on the first entry of a turn; OnFieldSelectCancelled reopens hand
            // selection with false.
            StartHandSelect(true);
            
            return await m_ResultSubject;
        }
        
        
        /// <summary>手札の選択が完了</summary>
        private void OnHandSelectResulted(HandSelectResult result)
        {
            // Any result other than Pass is cast to int and used as the chosen hand index for
            // field selection.
            if (result == HandSelectResult.Pass)
            {
                Determine(PlayerActionFactory.CreatePass(PlayerIndex));
            }
            else
            {
                StartFieldSelect((int)result);
            }
        }

        /// <summary>場札決定処理終了</summary>
        private void FinishFieldSelect()
        {
            // Makes every field card selectable again, then the -1 indices deselect all field
            // cards and clear the score preview before the menu is closed.
            ResetIsFieldCardSelectable();
            SetSelectedFieldIndex(-1, -1);

            m_FieldCardSelectMenu.Exit();
            m_FieldCardSelectMenu = null;
        }
        
        /// <summary>内容決定</summary>
        private void OnFieldSelectDecided(int handIndex, int fieldIndex)
        {
            // The field menu is closed first and Determine then tears down the hand menu, so both
            // menus are gone before the action is reported.
            FinishFieldSelect();
            Determine(PlayerActionFactory.CreateChangeCard(PlayerIndex, handIndex, fieldIndex));
        }

        /// <summary>場札キャンセル</summary>
        private void OnFieldSelectCancelled()
        {
            FinishFieldSelect();
            
            // 手札を再選択
            StartHandSelect(false);
        }
        
        /// <summary>行動を決定する</summary>
        private void Determine(IExecutablePlayerAction action)
        {
            // Highlights are reset while SituationModel still refers to this turn, because both
            // helpers walk its hand list.
            ResetIsHandCardSelectable();
            SetSelectedHandIndex(-1);
            
            m_Disposable.Clear();
            InstructionView.Hide();
            
            m_HandSelectMenu.Exit();
            m_HandSelectMenu = null;

            // OnCompleted is what releases the awaiting DetermineInputAsync; the field is then
            // cleared for the next turn.
            m_ResultSubject.OnNext(action);
            m_ResultSubject.OnCompleted();
            m_ResultSubject = null;

            // The camera move is fire-and-forget, so the action is reported without waiting for
            // the move to finish.
            CameraUtil.ChangeCameraState(Camera,
                CameraUtil.BoardGameSituation.Result, 0.5f, CameraOffset).Forget();
        }

        /// <summary>カードの選択可能表示を更新</summary>
        private void ReflectIsHandCardSelectable()
        {
            for (int i = 0; i < SituationModel.PlayerList[PlayerIndex].HandList.Count; i++)
            {
                // Each hand card's view is looked up by its model and marked selectable exactly
                // when the turn allows that slot.
                SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.PlayerList[PlayerIndex].HandList[i]).SetIsSelectable(Turn.GetIsHandSlotSelectable(i));
            }
        }

        /// <summary>カードの選択可能表示をリセットする</summary>
        private void ResetIsHandCardSelectable()
        {
            for (int i = 0; i < SituationModel.PlayerList[PlayerIndex].HandList.Count; i++)
            {
                // Undoes ReflectIsHandCardSelectable by marking every hand card selectable again.
                SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.PlayerList[PlayerIndex].HandList[i]).SetIsSelectable(true);
            }
        }
        
        /// <summary>カードの選択可能表示を更新</summary>
        private void ReflectIsFieldCardSelectable()
        {
            for (int i = 0; i < SituationModel.Field.CardList.Count; i++)
            {
                SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.Field.CardList[i]).SetIsSelectable(Turn.GetIsFieldSlotSelectable(i));
            }
        }

        /// <summary>カードの選択可能表示をリセットする</summary>
        private void ResetIsFieldCardSelectable()
        {
            for (int i = 0; i < SituationModel.Field.CardList.Count; i++)
            {
                SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.Field.CardList[i]).SetIsSelectable(true);
            }
        }
        
        /// <summary>選択手札の反映</summary>
        private void SetSelectedHandIndex(int index)
        {
            for (int i = 0; i < SituationModel.PlayerList[PlayerIndex].HandList.Count; i++)
            {
                var cardView = SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.PlayerList[PlayerIndex].HandList[i]);
                
                // An index of -1 matches no card, so every hand card is deselected and the
                // instruction anchor is left as it was.
                cardView.SetIsSelected(index == i, true);

                if (index == i)
                {
                    InstructionView.LocatorBinder.Bind(cardView.InstructionLocator);
                }
            }
            
            // Refreshes the key help so the Decide entry reflects the newly selected slot.
            ShowInstructionHandSelect(index);
        }
        
        /// <summary>選択場札の反映</summary>
        private void SetSelectedFieldIndex(int handIndex, int fieldIndex)
        {
            for (int i = 0; i < SituationModel.Field.CardList.Count; i++)
            {
                var cardView = SituationView.SituationCardView.CardViewCollection.GetCardView(SituationModel.Field.CardList[i]);
                
                cardView.SetIsSelected(fieldIndex == i, false);
                
                if (fieldIndex == i)
                {
                    InstructionView.LocatorBinder.Bind(cardView.InstructionLocator);
                }
            }
            
            ShowInstructionFieldSelect(fieldIndex);

            // どっちも選択されているときのみ得点表示
            if (handIndex >= 0 && fieldIndex >= 0)
            {
                // 得点計算用にモデル生成
                var predictableSituationModel = new PredictableSituationModel(SituationModel);
                // カードを入れ替える
                predictableSituationModel.ChangeCard(fieldIndex, PlayerIndex, handIndex);
                ISituationScore score = predictableSituationModel.CalculateProgressingScore(PlayerIndex);
                
                SituationView.SituationScoreView.SelfPreviewableScoreView.SetPreviewScore(score.PlayerScoreList[PlayerIndex].Point);
            }
            else
            {
                SituationView.SituationScoreView.SelfPreviewableScoreView.ResetPreview();
            }
        }

        private void StartLeaderSkillSelect(IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills)
        {
            // The presenter is added to the shared disposable, so clearing that collection also
            // disposes this menu.
            var menuPresenter = new LeaderSkillSelectMenuPresenter(SituationView.LeaderSkillsView, selectableLeaderSkills, MenuParent).AddTo(m_Disposable);
            
            menuPresenter.Decided
                .Subscribe(index =>
                {
                    // The exit is not awaited, so the chosen skill is reported straight away.
                    menuPresenter.Exit().Forget();
                
                    // The decided index selects from the same list the menu was built from.
                    m_LeaderSkillResultSubject.OnNext(selectableLeaderSkills[index]);
                    m_LeaderSkillResultSubject.OnCompleted();
                    m_LeaderSkillResultSubject = null;
                }).AddTo(m_Disposable);
            
            menuPresenter.Enter(0).Forget();
        }

        private void ShowInstructionHandSelect(int selectingIndex)
        {
            InstructionView.ShowDescription("MID_BOARDGAME_ANIMALS_HAND_SELECTION_DESCRIPTION");
            // Decide is shown enabled only when a slot is highlighted and the turn allows that
            // slot, and Pass only when the turn allows passing.
            InstructionView.ShowKeyHelpParams(
                KeyHelpViewModelFactory.Create("MID_HELP_MENU_SELECT", 2, 3),
                selectingIndex >= 0 && Turn.GetIsHandSlotSelectable(selectingIndex) ? KeyHelpViewModelFactory.Create("MID_HELP_MENU_DECIDE", 4) : KeyHelpViewModelFactory.CreateDisabled("MID_HELP_MENU_DECIDE", 4), 
                Turn.IsPassEnabled ? KeyHelpViewModelFactory.Create("MID_BOARDGAME_ANIMALS_INPUT_PASS", 7) : KeyHelpViewModelFactory.CreateDisabled("MID_BOARDGAME_ANIMALS_INPUT_PASS", 7));
        }
        
        private void ShowInstructionFieldSelect(int selectingIndex)
        {
            InstructionView.ShowDescription("MID_BOARDGAME_ANIMALS_FIELD_SELECTION_DESCRIPTION");
            // Field selection shows Cancel in place of Pass, and Decide follows the same rule as
            // in hand selection, checked against field slots.
            InstructionView.ShowKeyHelpParams(
                KeyHelpViewModelFactory.Create("MID_HELP_MENU_SELECT", 2, 3),
                selectingIndex >= 0 && Turn.GetIsFieldSlotSelectable(selectingIndex) ? KeyHelpViewModelFactory.Create("MID_HELP_MENU_DECIDE", 4) : KeyHelpViewModelFactory.CreateDisabled("MID_HELP_MENU_DECIDE", 4), 
                KeyHelpViewModelFactory.Create("MID_HELP_MENU_CANCEL", 5));
        }
    }
}
