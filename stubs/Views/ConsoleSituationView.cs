// Console stand-ins for the board game's screen: the situation view with its card, score and
// leader skill views, and the talk UI it carries, which ticks the talkable state's topic context,
// prints each accepted topic and refreshes the triggers, as the talk system does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.Character;
using Fensalix.Talk;
using Fensalix.Talk.Controller;
using HeavisideCreations.Graphics.Locator;
using HeavisideCreations.Sts;
using HeavisideCreations.Time;

namespace Fensalix.BoardGame.Animals.ConsoleViews
{
    public class ConsoleSituationView : ISituationView
    {
        private const float c_TalkTickSeconds = 0.1f;

        private readonly ConsoleSituationCardView m_CardView = new ConsoleSituationCardView();
        private readonly ConsoleScoreView m_ScoreView = new ConsoleScoreView();
        private readonly ConsoleLeaderSkillsView m_LeaderSkillsView = new ConsoleLeaderSkillsView();
        private readonly CancellationTokenSource m_TalkCancellation = new CancellationTokenSource();

        public ISituationCardView SituationCardView => m_CardView;
        public ISituationScoreView SituationScoreView => m_ScoreView;
        public ILeaderSkillsView LeaderSkillsView => m_LeaderSkillsView;

        public void InitializeView(ClerkPosition clerkPosition, ICardAnimatorCollection cardAnimatorCollection,
                                   Func<ILeaderSkillMaster, IViewModel> getLeaderSkillViewModel)
        {
            m_CardView.CardAnimators = cardAnimatorCollection;
            m_LeaderSkillsView.GetViewModel = getLeaderSkillViewModel;
            Console.WriteLine($"table ready, clerk at {clerkPosition}");
        }

        public void FinalizeView()
        {
            m_TalkCancellation.Cancel();
            Console.WriteLine("table closed");
        }

        public void SetTalkableState(ITalkableState state)
        {
            Talk(state.TopicConditionContext, m_TalkCancellation.Token).Forget();
        }

        private async UniTask Talk(IControllableTopicConditionContext context, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await TimerFactory.WaitWithUnityTime(c_TalkTickSeconds, this, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;

                context.AdvanceTime(c_TalkTickSeconds);
                var accepted = Topic.All.Where(topic => topic.Conditions.All(context.IsAccepted)).ToList();
                foreach (var topic in accepted)
                {
                    Console.WriteLine($"talk: {topic.Name}");
                }
                if (accepted.Count > 0) context.RefreshTrigger();
            }
        }
    }

    /// <summary>A talk topic: taken when all of its conditions are accepted.</summary>
    internal sealed class Topic
    {
        private sealed class Condition : ITopicConditionElement
        {
            public Condition(ConditionType type, params int[] args)
            {
                Type = type;
                ArgList = args;
            }

            public ConditionType Type { get; }
            public IReadOnlyList<int> ArgList { get; }
        }

        public static readonly IReadOnlyList<Topic> All = new[]
            {
                new Topic("game start", new Condition(ConditionType.BoardGameStart)),
                new Topic("hands opened", new Condition(ConditionType.BoardGameHandOpened)),
                new Topic("you changed a card, ahead", new Condition(ConditionType.BoardGamePlayerCardChanged), new Condition(ConditionType.BoardGamePlayerScoreAhead)),
                new Topic("you changed a card, even", new Condition(ConditionType.BoardGamePlayerCardChanged), new Condition(ConditionType.BoardGamePlayerScoreEven)),
                new Topic("you changed a card, behind", new Condition(ConditionType.BoardGamePlayerCardChanged), new Condition(ConditionType.BoardGamePlayerScoreBehind)),
                new Topic("opponent changed a card", new Condition(ConditionType.BoardGameOpponentCardChanged)),
                new Topic("you passed", new Condition(ConditionType.BoardGameLeaderSkillMotionPlayer)),
                new Topic("opponent passed", new Condition(ConditionType.BoardGameLeaderSkillMotionOpponent)),
                new Topic("scores counted", new Condition(ConditionType.BoardGameScoreCalculated)),
                new Topic("game finished", new Condition(ConditionType.BoardGameFinish)),
            }
            .Concat(Enumerable.Range(1, 3).SelectMany(round => new[]
            {
                new Topic($"round {round} start", new Condition(ConditionType.BoardGameRoundStart, round)),
                new Topic($"round {round} finishing", new Condition(ConditionType.BoardGameRoundFinishStart, round)),
            }))
            .ToArray();

        private Topic(string name, params ITopicConditionElement[] conditions)
        {
            Name = name;
            Conditions = conditions;
        }

        public string Name { get; }
        public IReadOnlyList<ITopicConditionElement> Conditions { get; }
    }

    internal sealed class ConsoleSituationCardView : ISituationCardView
    {
        public ICardAnimatorCollection CardAnimators { get; set; }
        public ICardViewCollection CardViewCollection { get; } = new ConsoleCardViewCollection();
        public IReadOnlyList<IStockView> StockViews { get; } = new[] { new ConsoleStockView(0), new ConsoleStockView(1) };

        public ICardAnimator GetCardAnimator(int playerIndex) => CardAnimators.GetCardAnimator(playerIndex);

        public ICardAnimator GetCardAnimator_Old(int playerIndex) => CardAnimators.GetCardAnimator(playerIndex);

        public UniTask PlayHandToStockAnimation(int playerIndex, ILookup<int, (int SemanticEvenness, ILocatorBinder LocatorBinder)> cards,
                                                CancellationToken cancellationToken = default)
        {
            foreach (var pile in cards)
            {
                Console.WriteLine($"P{playerIndex} hand -> stock pile {pile.Key}: {string.Join(", ", pile.Select(card => card.LocatorBinder.ToString()))}");
            }
            return UniTask.CompletedTask;
        }
    }

    internal sealed class ConsoleScoreView : ISituationScoreView, ISelfPreviewableScoreView
    {
        public ISelfPreviewableScoreView SelfPreviewableScoreView => this;

        public void SetScore(ISituationScore progressingScore, ISituationScore resultScore)
        {
            var points = resultScore.PlayerScoreList.Select((score, index) => $"P{index} {score.Point}");
            Console.WriteLine($"score: {string.Join(", ", points)}; P0 with hand {progressingScore.PlayerScoreList[0].Point}");
        }

        public void SetPreviewScore(int point) => Console.WriteLine($"preview: {point} with this swap");

        public void ResetPreview() => Console.WriteLine("preview: none");
    }

    internal sealed class ConsoleLeaderSkillsView : ILeaderSkillsView
    {
        public Func<ILeaderSkillMaster, IViewModel> GetViewModel { get; set; }

        public void SetSelectableLeaderSkills(IReadOnlyList<ILeaderSkillMaster> leaderSkills)
        {
            Console.WriteLine(leaderSkills == null
                ? "leader skill offer closed"
                : $"choose a leader skill: {string.Join(", ", leaderSkills.Select((skill, index) => $"{index} {GetViewModel(skill).Text}"))}");
        }

        public void SetLeaderSkill(int playerIndex, ILeaderSkillMaster leaderSkill)
        {
            Console.WriteLine($"P{playerIndex} leader skill: {GetViewModel(leaderSkill).Text}");
        }
    }
}
