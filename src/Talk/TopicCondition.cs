/*
 * Declares the kinds of talk topic conditions the board game can raise, and the context that
 * decides whether a condition element is met. An element pairs a kind with a list of integer
 * arguments. The context base sends IsAccepted on to IsAcceptedImpl and leaves time and trigger
 * handling to subclasses. A talkable state is a runnable state that exposes its situation index
 * and its condition context, and Subscribe passes it to a talk view.
 */
using System.Collections.Generic;
using HeavisideCreations.StateMachine;

namespace Fensalix.Talk
{
    /// <summary>トピック条件の種類。</summary>
    public enum ConditionType
    {
        BoardGameStart,
        BoardGameFinish,
        BoardGameRoundStart,
        BoardGameRoundNumber,
        BoardGameRoundFinishStart,
        BoardGameRoundMoreThan,
        BoardGameScoreCalculated,
        BoardGamePlayerScoreBehind,
        BoardGamePlayerScoreEven,
        BoardGamePlayerScoreAhead,
        BoardGameHandOpened,
        BoardGamePlayerCardChanged,
        BoardGameOpponentCardChanged,
        BoardGamePlayerAllCardChanged,
        BoardGameOpponentAllCardChanged,
        BoardGamePlayerCardIndex,
        BoardGameOpponentCardIndex,
        BoardGamePlayerCardTypeLost,
        BoardGameOpponentCardTypeLost,
        BoardGameCardTypeLost,
        BoardGameCurrentBoardGameIndex,
        BoardGameLeaderSkillMotionPlayer,
        BoardGameLeaderSkillMotionOpponent,
        BoardGameTurnNumber,
    }
}

namespace Fensalix.Talk.Controller
{
    /// <summary>トピック条件の一要素。</summary>
    public interface ITopicConditionElement
    {
        ConditionType Type { get; }
        IReadOnlyList<int> ArgList { get; }
    }

    public interface IControllableTopicConditionContext
    {
        bool IsAccepted(ITopicConditionElement element);

        /// <summary>Lets the talk system's time pass.</summary>
        void AdvanceTime(float deltaSeconds);

        /// <summary>Clears the one-shot triggers once a topic has been taken.</summary>
        void RefreshTrigger();
    }

    public abstract class TopicConditionContextBase : IControllableTopicConditionContext
    {
        /// <summary>
        /// The recollection id is set once here, and the base never changes it.
        /// </summary>
        protected TopicConditionContextBase(int recollectionId)
        {
            RecollectionId = recollectionId;
        }

        /// <summary>思い出補正ID</summary>
        public int RecollectionId { get; }

        /// <summary>
        /// IsAccepted is not virtual, so a subclass can change acceptance only by overriding
        /// IsAcceptedImpl.
        /// </summary>
        public bool IsAccepted(ITopicConditionElement element) => IsAcceptedImpl(element);

        public abstract void AdvanceTime(float deltaSeconds);

        public abstract void RefreshTrigger();

        protected abstract bool IsAcceptedImpl(ITopicConditionElement element);
    }

    /// <summary>会話できる状態。</summary>
    public interface ITalkableState : IState
    {
        int SituationIndex { get; }
        IControllableTopicConditionContext TopicConditionContext { get; }
    }

    /// <summary>The talk UI that takes a talkable state.</summary>
    public interface ITalkableStateView
    {
        void SetTalkableState(ITalkableState state);
    }

    public static class TalkableStateExtensions
    {
        /// <summary>Hands the talkable state to the talk view.</summary>
        public static void Subscribe(this ITalkableState state, ITalkableStateView view)
        {
            // No subscription object is created or returned; the view simply receives the state.
            view.SetTalkableState(state);
        }
    }
}
