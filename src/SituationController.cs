/*
 * Runs a whole match. The constructor builds the situation model from the deck and score
 * calculator, creates the topic context and sets up the view. The state sequence then starts the
 * game, plays every round, walks the camera through the four card types in the tutorial, and
 * finishes. Leader skills chosen in round 1 come back through DecideLeaderSkill, which records
 * them for the final round's extra turns and registers score modifiers on the shared calculator.
 * The one TopicContext is passed to every round, so talk conditions see progress across the whole
 * match.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.Character;
using Fensalix.Talk.Controller;
using Cysharp.Threading.Tasks;
using HeavisideCreations;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.StateMachine;
using HeavisideCreations.Time;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Playables;
using IScoreModifierLeaderSkill = Fensalix.BoardGame.Animals.Model.IScoreModifierLeaderSkill;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal sealed class SituationController : StateMachineBase, ISituationController, ITalkableState
    {
        private const float c_GameFinishedWaitSeconds = 3.0f;
        
        private SituationControllerArgs Args { get; }
        private IControllableSituationModel Model { get; }
        private TopicConditionContext TopicContext { get; }

        int ITalkableState.SituationIndex => Args.TalkSituationIndex;
        public IControllableTopicConditionContext TopicConditionContext => TopicContext;
        
        public ISituationScore ResultScore { get; private set; }

        /// <summary>
        /// Maps player index to the leader skill chosen for that player. It is filled during round
        /// 1 and read when building the last round's turn order.
        /// </summary>
        private Dictionary<int, ILeaderSkillMaster> m_ActiveLeaderSkills = new Dictionary<int, ILeaderSkillMaster>();
        
        public SituationController(SituationControllerArgs args)
        {
            Args = args;

            var modelArgs = new SituationModelArgs
            {
                DeckCards = args.DeckCards,
                ScoreCalculator = args.ScoreCalculator,
            };
            Model = SituationModelFactory.CreateSituation(modelArgs);
            TopicContext = new TopicConditionContext(args.RecollectionId, args.GameCount);

            // The tutorial places the clerk at TutorialRight instead of Right.
            args.SituationView.InitializeView(args.IsTutorial ? ClerkPosition.TutorialRight : ClerkPosition.Right,
                                              args.CardAnimatorCollection, args.GetLeaderSkillViewModel);
            
            this.Subscribe(args.SituationView);
        }

        protected override IEnumerable<IState> GetStateEnumerable()
        {
            yield return new AsyncState(StartGame);

            // Turn numbers run on across rounds: with four turns per round, round 1 covers 1 to 4
            // and round 2 starts at 5.
            var nextTurnIndex = 1;

            for (var roundIndex = 1; roundIndex <= Args.RoundCount; roundIndex++)
            {
                // Players alternate, with two turns each per round.
                var turnPlayerOrder = new List<int>
                {
                    0, 1, 0, 1
                };

                // Extra turns are appended after the regular four, player 0 first, e.g. 0, 1, 0,
                // 1, 0, 1 when both players hold an extra-turn skill.
                if (roundIndex == Args.RoundCount)
                {
                    //ラ・スカイ保持者は最終ターンに2回目をやる
                    if (m_ActiveLeaderSkills.TryGetValue(0, out var player0Skill) && player0Skill is IExtraTurnLeaderSkill)
                    {
                        turnPlayerOrder.Add(0);
                    }

                    if (m_ActiveLeaderSkills.TryGetValue(1, out var player1Skill) && player1Skill is IExtraTurnLeaderSkill)
                    {
                        turnPlayerOrder.Add(1);
                    }
                }
                
                var args = new RoundArgs
                           {
                               Model = Model,
                               TopicContext = TopicContext,
                               IsTutorial = Args.IsTutorial,
                               RoundIndex = roundIndex,
                               StartTurnIndex = nextTurnIndex,
                               PlayerAgents = Args.PlayerAgents,
                               TurnPlayerOrder = turnPlayerOrder.ToArray(), // プレイヤーを操作する順番
                               LeaderSkillSelectPlayerOrder = new[] { 0, 1 },
                               SelectableLeaderSkills = roundIndex == 1 ? Args.SelectableLeaderSkills : null,
                               DecideLeaderSkillCallback = DecideLeaderSkill,
                               SituationCardView = Args.SituationView.SituationCardView,
                               SituationScoreView = Args.SituationView.SituationScoreView
                           };

                yield return new RoundState(args);

                // Uses the list actually played this round, so extra turns are counted too.
                nextTurnIndex += turnPlayerOrder.Count;
            }

            if (Args.IsTutorial)
            {
                for (var i = 0; i < 4; i++)
                {
                    // Copied per iteration because the lambda runs later and a for-loop variable
                    // is shared by all iterations.
                    var descriptionIndex = i;
                
                    yield return new AsyncState(token =>
                    {
                        return DescriptionTutorial(descriptionIndex, token);
                    });
                }
            }

            yield return new AsyncState(FinishGame);
        }

        private async UniTask StartGame(CancellationToken cancellationToken)
        {
            TopicContext.StartGame();
            await Args.SituationView.SituationCardView.GetCardAnimator_Old(0).PlayAnimation("GameStart", null, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
        }

        private async UniTask FinishGame(CancellationToken cancellationToken)
        {
            // The result is taken before the wait, so ResultScore is set even if the wait is
            // cancelled.
            ResultScore = Model.CalculateResult();
            TopicContext.FinishGame();
            ServiceLocator.Resolve<ICharacterCollection>().GetCharacterFromIndex(0).Animator.SetInteger("IdleState", 2);
            
            await TimerFactory.WaitWithUnityTime(c_GameFinishedWaitSeconds, this, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            // Skipped when cancelled during the wait.
            Args.SituationView.FinalizeView();
        }

        private UniTask DescriptionTutorial(int i, CancellationToken cancellationToken)
        {
            var offsetPosition = Vector3.zero;
            if (Args.IsTutorial)
            {
                // Shifts the camera by 2 × -0.4825 = -0.965 on x. This method is reached only in
                // tutorial mode, so the offset always applies.
                offsetPosition = new Vector3(2 * -0.48250f, 0, 0);
            }
                        
            switch (i)
            {
                case 0:
                    // Each camera move is started without being awaited, and the returned wait
                    // sets how long the step lasts. Monkey, Insect and Mole get 4 s; Falcon gets 9
                    // s, and so does any index from 3 up.
                    CameraUtil.ChangeCameraState(ServiceLocator.Resolve<ICamera>(), CameraUtil.BoardGameSituation.Monkey, 0.5f, offsetPosition).Forget();
                    return TimerFactory.WaitWithUnityTime(4.0f, this, cancellationToken);
                case 1: 
                    CameraUtil.ChangeCameraState(ServiceLocator.Resolve<ICamera>(), CameraUtil.BoardGameSituation.Insect, 0.5f, offsetPosition).Forget();
                    return TimerFactory.WaitWithUnityTime(4.0f, this, cancellationToken);
                case 2: 
                    CameraUtil.ChangeCameraState(ServiceLocator.Resolve<ICamera>(), CameraUtil.BoardGameSituation.Mole, 0.5f, offsetPosition).Forget();
                    return TimerFactory.WaitWithUnityTime(4.0f, this, cancellationToken);
                default: 
                    CameraUtil.ChangeCameraState(ServiceLocator.Resolve<ICamera>(), CameraUtil.BoardGameSituation.Falcon, 0.5f, offsetPosition).Forget();
                    return TimerFactory.WaitWithUnityTime(9.0f, this, cancellationToken);  
            }
        }
        
        /// <summary>
        /// A later call for the same player overwrites the entry. Only score-modifier skills reach
        /// the calculator, while every skill is recorded and shown in the view.
        /// </summary>
        private void DecideLeaderSkill(int playerIndex, ILeaderSkillMaster master)
        {
            m_ActiveLeaderSkills[playerIndex] = master;

            if (master is IScoreModifierLeaderSkill scoreModifierLeaderSkill)
            {
                Args.ScoreCalculator.SetLeaderSkill(playerIndex, scoreModifierLeaderSkill);
            }
            
            Args.SituationView.LeaderSkillsView.SetLeaderSkill(playerIndex, master);
        }
    }
}
