/*
 * Declares the game screen as parts the controller drives. These are card views created and
 * disposed per card model, stock piles, the score and preview score displays, the leader skill
 * displays, and a card animator for each player. The situation view is also a talk view, so it can
 * receive a talkable state. Card animations return UniTask and accept a cancellation token, so
 * they can be awaited one after another and cut short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.Character;
using Fensalix.Talk.Controller;
using HeavisideCreations.Graphics.Locator;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.View
{
    /// <summary>ゲーム画面。</summary>
    public interface ISituationView : ITalkableStateView
    {
        ISituationCardView SituationCardView { get; }
        ISituationScoreView SituationScoreView { get; }
        ILeaderSkillsView LeaderSkillsView { get; }

        void InitializeView(ClerkPosition clerkPosition, ICardAnimatorCollection cardAnimatorCollection,
                            Func<ILeaderSkillMaster, HeavisideCreations.Sts.IViewModel> getLeaderSkillViewModel);

        void FinalizeView();
    }

    /// <summary>カード表示。</summary>
    public interface ISituationCardView
    {
        ICardViewCollection CardViewCollection { get; }
        IReadOnlyList<IStockView> StockViews { get; }

        ICardAnimator GetCardAnimator(int playerIndex);

        ICardAnimator GetCardAnimator_Old(int playerIndex);

        /// <summary>Each card flies from the hand to its stock pile (globalIndex).</summary>
        UniTask PlayHandToStockAnimation(int playerIndex, ILookup<int, (int SemanticEvenness, ILocatorBinder LocatorBinder)> cards,
                                         CancellationToken cancellationToken = default);
    }

    public interface ICardViewCollection
    {
        void CreateCardView(ICardModel card);

        ICardView GetCardView(ICardModel card);

        void DisposeCardView(ICardModel card);
    }

    public interface ICardView
    {
        ILocatorBinder LocatorBinder { get; }

        /// <summary>Where the instruction points at this card.</summary>
        ILocator InstructionLocator { get; }

        void SetIsSelectable(bool isSelectable);

        void SetIsSelected(bool isSelected, bool isHandCard);
    }

    /// <summary>獲得札の山。</summary>
    public interface IStockView
    {
        int CurrentCount { get; }

        /// <summary>Adds the card; globalIndex is the pile it lands on, several cards may share one.</summary>
        void AddCard(ICardModel card, out int globalIndex, out int semanticEvenness);
    }

    public interface ILeaderSkillsView
    {
        /// <summary>null clears the offer.</summary>
        void SetSelectableLeaderSkills(IReadOnlyList<ILeaderSkillMaster> leaderSkills);

        void SetLeaderSkill(int playerIndex, ILeaderSkillMaster leaderSkill);
    }

    public interface ISituationScoreView
    {
        ISelfPreviewableScoreView SelfPreviewableScoreView { get; }

        /// <summary>
        /// Takes two scores of the same shape, such as those from CalculateProgressingScore and
        /// CalculateResult.
        /// </summary>
        void SetScore(ISituationScore progressingScore, ISituationScore resultScore);
    }

    /// <summary>Shows the user's score as it would be after the chosen swap.</summary>
    public interface ISelfPreviewableScoreView
    {
        /// <summary>
        /// The preview is a single point total; ResetPreview clears it again.
        /// </summary>
        void SetPreviewScore(int point);

        void ResetPreview();
    }

    public interface ICardAnimatorCollection
    {
        ICardAnimator GetCardAnimator(int playerIndex);
    }

    /// <summary>One player's card animations.</summary>
    public interface ICardAnimator
    {
        void SetInteger(string name, int value);

        UniTask PlayAnimation(string name, Action onFinished, CancellationToken cancellationToken = default);

        /// <summary>
        /// blend is a Vector3 blend value of the kind CardAnimationTaskUtil builds, for example
        /// (slot / 3, player, 0) for a field slot.
        /// </summary>
        UniTask DeckToField(ILocatorBinder card, Vector3 blend, bool isField, CancellationToken cancellationToken = default);

        UniTask MakeHand(ILocatorBinder card, ILocatorBinder[] shiftCards, int index, int slotIndex, int insertSlot, CancellationToken cancellationToken = default);

        UniTask PickFromField(ILocatorBinder card, Vector3 blend, bool isField, CancellationToken cancellationToken = default);

        UniTask PickFromHand(ILocatorBinder card, int handSlot, CancellationToken cancellationToken = default);

        UniTask Put(ILocatorBinder card, Vector3 blend, CancellationToken cancellationToken = default);

        UniTask BlankShift(ILocatorBinder[] shiftCards, int fromSlot, int toSlot, CancellationToken cancellationToken = default);

        UniTask Insert(ILocatorBinder card, int handSlot, CancellationToken cancellationToken = default);

        UniTask Slide(ILocatorBinder card, int fieldSlot, CancellationToken cancellationToken = default);

        UniTask ChangeCard(ILocatorBinder putCard, ILocatorBinder pickCard, ILocatorBinder[] shiftCards, int handSlot, int fieldSlot, int insertSlot,
                           CancellationToken cancellationToken = default);

        UniTask CleanupField(ILocatorBinder[] fieldCards, CancellationToken cancellationToken = default);
    }
}
