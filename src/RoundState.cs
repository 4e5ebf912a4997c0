/*
 * Runs one round of the board game as a sequence of states: start the round and deal, optionally
 * let players choose leader skills, play one turn per entry in the turn order, pause, then close
 * the round. StartRound creates the round object that FinishRound later uses, so the two must run
 * in that order on the same instance. Dealing and closing animations run for both players at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Cysharp.Threading.Tasks;
using HeavisideCreations.StateMachine;
using HeavisideCreations.Time;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// Input bundle filled by the caller for one round. TurnPlayerOrder and
    /// LeaderSkillSelectPlayerOrder hold player indices into PlayerAgents.
    /// </summary>
    internal sealed class RoundArgs
    {
        public IControllableSituationModel Model { get; set; }
        public TopicConditionContext TopicContext { get; set; }
        public bool IsTutorial { get; set; }
        public int RoundIndex { get; set; }
        public int StartTurnIndex { get; set; }
        public IReadOnlyList<IAgent> PlayerAgents { get; set; }
        public int[] TurnPlayerOrder { get; set; }
        public int[] LeaderSkillSelectPlayerOrder { get; set; }
        public IReadOnlyList<ILeaderSkillMaster> SelectableLeaderSkills { get; set; }
        public Action<int, ILeaderSkillMaster> DecideLeaderSkillCallback { get; set; }
        public ISituationCardView SituationCardView { get; set; }
        public ISituationScoreView SituationScoreView { get; set; }
    }
    
    internal sealed class RoundState : StateMachineBase
    {
        private const float c_RoundFinishingWaitSeconds = 1f;
        
        /// <summary>
        /// Set by StartRound and read by FinishRound. It is null until StartRound has run.
        /// </summary>
        private IControllableRound m_Round;

        private RoundArgs Args { get; }

        public RoundState(RoundArgs args)
        {
            Args = args;
        }

        protected override IEnumerable<IState> GetStateEnumerable()
        {
            yield return new AsyncState(StartRound);

            // Skill selection happens only when a non-empty list is supplied. SituationController
            // passes null for every round except the first.
            if (Args.SelectableLeaderSkills is not null && Args.SelectableLeaderSkills.Count > 0)
            {
                // The list is copied so that removing picked skills leaves the caller's list
                // intact. Each later player chooses from what remains, e.g. from A, B and C,
                // player 0 takes B and player 1 is offered A and C.
                var selectableSkills = Args.SelectableLeaderSkills.ToList();

                foreach (var index in Args.LeaderSkillSelectPlayerOrder)
                {
                    var state = new LeaderSkillSelectState(index,
                                                           Args.PlayerAgents[index],
                                                           selectableSkills,
                                                           Args.DecideLeaderSkillCallback);
                    
                    yield return state;
                    
                    // This runs only once enumeration resumes after the yielded selection state,
                    // so SelectedLeaderSkill holds that player's pick here.
                    selectableSkills.Remove(state.SelectedLeaderSkill);
                }
            }
            
            for (var i = 0; i < Args.TurnPlayerOrder.Length; i++)
            {
                // Turn numbers continue across rounds: with StartTurnIndex 5 and a four-entry
                // order, this round's turns are 5, 6, 7 and 8.
                var turnArgs = new TurnArgs
                {
                    Model = Args.Model,
                    TopicContext = Args.TopicContext,
                    IsTutorial = Args.IsTutorial,
                    TurnIndex = Args.StartTurnIndex + i,
                    PlayerIndex = Args.TurnPlayerOrder[i],
                    PlayerAgent = Args.PlayerAgents[Args.TurnPlayerOrder[i]],
                    SituationCardView = Args.SituationCardView,
                    SituationScoreView = Args.SituationScoreView,
                };
                
                yield return new TurnState(turnArgs);
            }

            yield return new AsyncState(token =>
            {
                return TimerFactory.WaitWithUnityTime(c_RoundFinishingWaitSeconds, this, token);
            });

            yield return new AsyncState(FinishRound);
        }

        /// <summary>
        /// Sends both the progressing score and the full result from the model to the score view.
        /// </summary>
        private void RefreshScore()
        {
            var progressingScore = Args.Model.CalculateProgressingScore();
            var score = Args.Model.CalculateResult();
            Args.SituationScoreView.SetScore(progressingScore, score);
        }

        private async UniTask StartRound(CancellationToken cancellationToken)
        {
            m_Round = RoundFactory.CreateRound(Args.RoundIndex);
            // Passes RoundIndex times the number of turns in this round, e.g. round 2 with four
            // turns gives 8.
            m_Round.StartRound(Args.Model, Args.RoundIndex * Args.TurnPlayerOrder.Length);

            // RoundIndex feeds the round-number conditions, while StartRound marks the round-start
            // condition for this round.
            Args.TopicContext.RoundIndex = Args.RoundIndex;
            Args.TopicContext.StartRound(Args.RoundIndex);

            Args.SituationCardView.CardViewCollection.StartRound(Args.Model);
            
            //手札を配る
            var dealtSlots = await Args.SituationCardView.DealHand(Args.Model.PlayerList, cancellationToken);
            // Each await is followed by a cancellation check, so the later dealing steps and the
            // score refresh are skipped once cancelled.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Defer builds each task only when WhenAll awaits it, and the two sequences then run
            // side by side. Player 0 deals the field and then lays out its hand using the slots
            // from DealHand; player 1 lays out its hand with no slots.
            var taskPlayer0 = UniTask.Defer(async () =>
            {
                //場札を配る
                await Args.SituationCardView.DealField(Args.Model.Field, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                //プレイヤーの手札を場に晒す
                await Args.SituationCardView.MakeHand(0, Args.Model.PlayerList[0], dealtSlots, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Both sequences call OpenHand. It only sets a flag, so the second call changes
                // nothing.
                Args.TopicContext.OpenHand();

                Args.SituationCardView.GetCardAnimator(0).SetInteger("IdleState", 3);
            });

            var taskPlayer1 = UniTask.Defer(async () =>
            {
                //CPUの手札を場に晒す
                await Args.SituationCardView.MakeHand(1, Args.Model.PlayerList[1], null, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                Args.TopicContext.OpenHand();
            });

            await UniTask.WhenAll(taskPlayer1, taskPlayer0);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Scores are shown only once both hands and the field are on the board.
            RefreshScore();
        }

        private async UniTask FinishRound(CancellationToken cancellationToken)
        {
            // Uses the round object created in StartRound. The topic condition receives that
            // object's RoundCount, not Args.RoundIndex.
            m_Round.FinishRound(Args.Model);
            Args.TopicContext.SetRoundFinishStarted(m_Round.RoundCount);

            // Refreshed before the closing animations, so the final scores are already on screen
            // while the cards are put away.
            RefreshScore();
            
            // Player 0 stocks its hand, then the field cards return one by one and their views are
            // disposed. Player 1 only stocks its hand, at the same time.
            var task0 = UniTask.Defer(async () =>
            {
                await Args.SituationCardView.StockHand(0, Args.Model.PlayerList[0],
                                                       Args.SituationCardView.StockViews[0],
                                                       cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                Args.SituationCardView.GetCardAnimator(0).SetInteger("IdleState", 2);
                
                //カードひとつずつに戻っていくモーションを再生
                await Args.SituationCardView.CleanupField(Args.Model.Field, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                for (var i = 0; i < Args.Model.Field.CardList.Count; i++)
                {
                    Args.SituationCardView.CardViewCollection.DisposeCardView(Args.Model.Field.CardList[i]);
                }
            });

            var task1 = Args.SituationCardView.StockHand(1, Args.Model.PlayerList[1],
                                                         Args.SituationCardView.StockViews[1],
                                                         cancellationToken);
            
            await UniTask.WhenAll(task1, task0);
            
            // Sets the score-calculated condition once both players' closing animations have
            // returned.
            Args.TopicContext.SetRoundFinished();
        }
    }
}
