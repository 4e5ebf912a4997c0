/*
 * Holds the board game's progress as flags and numbers so talk-topic conditions can be matched
 * against it. IsAcceptedImpl maps each ConditionType to one check, many of them against
 * ArgList[0]. The controllers set the flags through StartGame, StartRound, OpenHand,
 * SetRoundFinishStarted, SetRoundFinished and FinishGame, and player actions arrive through
 * SetPlayerActionExecuted. RefreshTrigger clears the event flags, and the action flags also expire
 * half a second after an action, counted through AdvanceTime. RoundIndex, TurnIndex and the score
 * advantage are not reset by RefreshTrigger and keep their last value.
 */
using Fensalix.BoardGame.Animals.Model;
using Fensalix.Character;
using Fensalix.Talk;
using Fensalix.Talk.Controller;
using HeavisideCreations.Time;
using UniRx;
using UnityEngine.Assertions;
using ITopicConditionElement = Fensalix.Talk.Controller.ITopicConditionElement;
using TopicConditionContextBase = Fensalix.Talk.Controller.TopicConditionContextBase;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal class TopicConditionContext : TopicConditionContextBase
    {
        /// <summary>
        /// Public setters. The round-number, round-more-than and turn-number conditions compare
        /// against these values.
        /// </summary>
        public int RoundIndex { get; set; }
        public int TurnIndex { get; set; }

        /// <summary>
        /// The BoardGameCurrentBoardGameIndex condition matches only an argument equal to this
        /// value.
        /// </summary>
        private const int c_CurrentBoardGameIndex = 0;

        private int m_CurrentGameCount;
        /// <summary>
        /// -1 means no round has started. The round conditions also require a value of at least 1.
        /// </summary>
        private int m_StartedRoundIndex = -1;
        private int m_FinishStartedRoundIndex = -1;
        /// <summary>
        /// Only its sign is used: below 0 is behind, 0 is even, above 0 is ahead.
        /// </summary>
        private int m_PlayerScoreAdvantage;
        private bool m_isBoardGameStarted;
        private bool m_isBoardGameFinished;
        private bool m_isScoreCalculated;
        private bool m_isHandOpened;
        /// <summary>
        /// -1 means no change is pending.
        /// </summary>
        private int m_PlayerChangedCardType = -1;
        private int m_OpponentChangedCardType = -1;
        private bool m_isPlayerAllCardChanged;
        private bool m_isOpponentAllCardChanged;
        private bool m_isPlayerPassed;
        private bool m_isOpponentPassed;

        /// <summary>
        /// Seconds left before the action flags are cleared. 0 means no countdown is running.
        /// </summary>
        private float m_PlayerActTriggerDuration;
        
        public TopicConditionContext(int recollectionId, int gameCount) : base(recollectionId)
        {
            m_CurrentGameCount = gameCount;
            // Starts true, so the game-start condition can match before StartGame is called.
            m_isBoardGameStarted = true;
        }

        /// <summary>
        /// Counts down only while a window is open. The call that takes it to 0 or below clears all
        /// action flags, e.g. 0.5 with steps of 0.3 gives 0.2, then -0.1 and the clear.
        /// </summary>
        public override void AdvanceTime(float deltaSeconds)
        {
            if (m_PlayerActTriggerDuration > 0)
            {
                m_PlayerActTriggerDuration -= deltaSeconds;

                if (m_PlayerActTriggerDuration <= 0)
                {
                    m_PlayerActTriggerDuration = 0;

                    m_PlayerChangedCardType = -1;
                    m_OpponentChangedCardType = -1;
                    m_isPlayerAllCardChanged = false;
                    m_isOpponentAllCardChanged = false;
                    m_isPlayerPassed = false;
                    m_isOpponentPassed = false;
                }
            }
        }

        public override void RefreshTrigger()
        {
            // Zeroing the countdown stops AdvanceTime from clearing the flags again later.
            m_PlayerActTriggerDuration = 0;

            m_isBoardGameStarted = false;
            m_isBoardGameFinished = false;
            m_StartedRoundIndex = -1;
            m_FinishStartedRoundIndex = -1;
            m_isScoreCalculated = false;
            m_isHandOpened = false;
            m_PlayerChangedCardType = -1;
            m_OpponentChangedCardType = -1;
            m_isPlayerAllCardChanged = false;
            m_isOpponentAllCardChanged = false;
            m_isPlayerPassed = false;
            m_isOpponentPassed = false;
        }

        protected override bool IsAcceptedImpl(ITopicConditionElement element)
        {
            ConditionType type = element.Type;
            switch (type)
            {
                case ConditionType.BoardGameStart:
                    return m_isBoardGameStarted;
                case ConditionType.BoardGameFinish:
                    return m_isBoardGameFinished;
                case ConditionType.BoardGameRoundStart:
                    // Matches only the exact round that was started, e.g. StartRound(2) satisfies
                    // an argument of 2 but not 1.
                    return m_StartedRoundIndex >= 1 && m_StartedRoundIndex == element.ArgList[0];
                case ConditionType.BoardGameRoundNumber:
                    return RoundIndex == element.ArgList[0];
                case ConditionType.BoardGameRoundFinishStart:
                    return m_FinishStartedRoundIndex >= 1 && m_FinishStartedRoundIndex == element.ArgList[0]; 
                case ConditionType.BoardGameRoundMoreThan:
                    // Strictly greater: in round 2, an argument of 2 fails and 1 passes.
                    return RoundIndex > element.ArgList[0];
                case ConditionType.BoardGameScoreCalculated:
                    return m_isScoreCalculated;
                case ConditionType.BoardGamePlayerScoreBehind:
                    return m_PlayerScoreAdvantage < 0;
                case ConditionType.BoardGamePlayerScoreEven:
                    return m_PlayerScoreAdvantage == 0;
                case ConditionType.BoardGamePlayerScoreAhead:
                    return m_PlayerScoreAdvantage > 0;
                case ConditionType.BoardGameHandOpened:
                    return m_isHandOpened;
                case ConditionType.BoardGamePlayerCardChanged:
                    return m_PlayerChangedCardType >= 0;
                case ConditionType.BoardGameOpponentCardChanged:
                    return m_OpponentChangedCardType >= 0;
                case ConditionType.BoardGamePlayerAllCardChanged:
                    return m_isPlayerAllCardChanged;
                case ConditionType.BoardGameOpponentAllCardChanged:
                    return m_isOpponentAllCardChanged;
                case ConditionType.BoardGamePlayerCardIndex:
                    return m_PlayerChangedCardType >= 0 && m_PlayerChangedCardType == element.ArgList[0];
                case ConditionType.BoardGameOpponentCardIndex:
                    return m_OpponentChangedCardType >= 0 && m_OpponentChangedCardType == element.ArgList[0];
                case ConditionType.BoardGamePlayerCardTypeLost:
                    return false; // 補助メモリの件数によって変わるが、コントローラは件数を持っていない
                case ConditionType.BoardGameOpponentCardTypeLost:
                    return false; // 補助メモリの件数によって変わるが、コントローラは件数を持っていない
                case ConditionType.BoardGameCardTypeLost:
                    return false; // 補助メモリの件数によって変わるが、コントローラは件数を持っていない
                case ConditionType.BoardGameCurrentBoardGameIndex:
                    return element.ArgList[0] == c_CurrentBoardGameIndex;
                // The leader-skill motion conditions are answered from the pass flags set by
                // IPlayerActionPass.
                case ConditionType.BoardGameLeaderSkillMotionPlayer:
                    return m_isPlayerPassed;
                case ConditionType.BoardGameLeaderSkillMotionOpponent:
                    return m_isOpponentPassed;
                case ConditionType.BoardGameTurnNumber:
                    // Passes from the given turn onward, unlike the exact round checks.
                    return TurnIndex >= element.ArgList[0];
                default:
                    return false;
            }
        }

        public void StartGame()
        {
            m_isBoardGameStarted = true;
        }

        public void StartRound(int roundIndex)
        {
            m_StartedRoundIndex = roundIndex;
        }

        public void OpenHand()
        {
            m_isHandOpened = true;
        }

        public void SetRoundFinishStarted(int roundIndex)
        {
            m_FinishStartedRoundIndex = roundIndex;
        }

        public void SetRoundFinished()
        {
            // The end of a round is exposed as the score-calculated condition.
            m_isScoreCalculated = true;
        }

        public void FinishGame()
        {
            m_isBoardGameFinished = true;
        }

        public void SetPlayerActionExecuted(IPlayerAction action)
        {
            // Player index 0 counts as the player and any other index as the opponent. Each
            // handled action restarts the half-second window, and other action types are ignored.
            switch (action)
            {
                case IPlayerActionChangeCard actionChangeCard:
                    {
                        SetPlayerActionTriggerDuration();

                        // Records the type of the card taken from the field, which the card-index
                        // conditions compare against.
                        if(action.PlayerIndex == 0)
                            m_PlayerChangedCardType = actionChangeCard.CardFromField.Master.Type;
                        else
                            m_OpponentChangedCardType = actionChangeCard.CardFromField.Master.Type;
                        break;
                    }
                case IPlayerActionChangeAll _:
                    {
                        SetPlayerActionTriggerDuration();

                        if(action.PlayerIndex == 0)
                            m_isPlayerAllCardChanged = true;
                        else
                            m_isOpponentAllCardChanged = true;
                        break;
                    }
                case IPlayerActionPass _:
                    {
                        SetPlayerActionTriggerDuration();

                        if(action.PlayerIndex == 0)
                            m_isPlayerPassed = true;
                        else
                            m_isOpponentPassed = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Each call restarts the window at 0.5 s rather than adding to the time that is left.
        /// </summary>
        private void SetPlayerActionTriggerDuration()
        {
            m_PlayerActTriggerDuration = 0.5f;
        }

        public void SetDisplayedScoreRefreshed(int playerScoreAdvantage)
        {
            m_PlayerScoreAdvantage = playerScoreAdvantage;
        }
    }
}
