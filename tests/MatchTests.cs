/*
 * End-to-end tests that drive whole matches through Match and use the captured console lines as
 * evidence of deals, swaps and scores. One test runs an all-computer match to the end, one steers
 * a user seat with key presses through a skill choice, a swap, a backed-out field menu and a pass,
 * and one checks a tutorial match. A theory reads the controller's topic condition context at set
 * points of a match, with the view's talk loop switched off so that only the test advances and
 * refreshes the triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fensalix.BoardGame.Animals.ConsoleViews;
using Fensalix.BoardGame.Animals.Controller;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.Talk;
using Fensalix.Talk.Controller;
using Xunit;
using static HeavisideCreations.Input.UnifiedKey.UI;

namespace Fensalix.BoardGame.Animals.Tests
{
    public class MatchTests
    {
        private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Indexed by card type, to turn the last word of a stock line back into a type; an unknown
        /// name would give -1.
        /// </summary>
        private static readonly string[] s_TypeNames = { "Monkey", "Insect", "Mole", "Falcon" };

        [Fact]
        public async Task ComputerMatchDealsEveryRoundAndScoresTheStockedHands()
        {
            using var match = new Match(-1, Match.Deck(9, 9, 9, 9), Array.Empty<ILeaderSkillMaster>());

            // A match that hangs fails at the timeout instead of blocking the test run.
            await match.Start().WaitAsync(s_Timeout);

            // The test expects eight dealt lines per round, four for each hand, with the field's
            // four counted separately on the next line.
            Assert.Equal(3 * 8, match.Count(" dealt "));
            Assert.Equal(3 * 4, match.Count("field <- "));
            // Each round: after the deal, after each of its four turns, and after the finish.
            Assert.Equal(3 * 6, match.Count("score: "));
            // Each player's stock is rebuilt from the "P{n} stock <- ... Type" lines, in the order
            // they were printed.
            var stocks = Enumerable.Range(0, 2).Select(player => match.Lines
                .Where(line => line.StartsWith($"P{player} stock <- "))
                .Select(line => (ICardModelMaster)new CardModelMaster(Array.IndexOf(s_TypeNames, line.Split(' ').Last())))
                .ToList()).ToList();
            // Twelve cards per player: three rounds of four hand cards.
            Assert.All(stocks, stock => Assert.Equal(12, stock.Count));
            // A fresh calculator has no leader skill set, and the match was given none, so the
            // controller's result must equal the plain rule score of the rebuilt stocks.
            var expected = ScoreCalculatorFactory.GetScoreCalculator().Calculate(stocks);
            Assert.Equal(expected.PlayerScoreList.Select(score => score.Point), match.Controller.ResultScore.PlayerScoreList.Select(score => score.Point));
        }

        [Fact]
        public void UserSeatPicksASkillSwapsTheChosenCardsBacksOutAndPasses()
        {
            // Index 0 is the monkey multiplier and index 1 is the extra turn.
            var skills = new ILeaderSkillMaster[] { new ScoreModifierLeaderSkillMaster(Match.Monkey, 1.5f), new ExtraTurnLeaderSkillMaster() };
            using var match = new Match(0, Match.Deck(9, 9, 9, 9), skills);
            match.Start();

            // One Right and Decide picks skill 1; then one Right and Decide picks hand slot 1, and
            // two Rights and Decide pick field slot 2, as the assertions below expect.
            match.Press(Right);
            match.Press(Decide);
            match.Press(Right);
            match.Press(Decide);
            match.Press(Right);
            match.Press(Right);
            match.Press(Decide);
            // Next turn: into field select, back out of it, then pass from the hand menu.
            match.Press(Decide);
            match.Press(Cancel);
            match.Press(Cancel);
            match.PlayOut();

            var lines = match.Lines.ToList();
            // Finds the focus line and takes the first card line after it, from its ninth
            // character on.
            string FocusedCard(string focusLine, string cardPrefix) => lines.Skip(lines.IndexOf(focusLine)).First(line => line.StartsWith(cardPrefix)).Substring(8);
            Assert.Contains("P0 leader skill: skill 1", lines);
            Assert.Contains($"P0 swaps hand slot 1 {FocusedCard("[Hand] focus 1", "> hand ")} <-> field slot 2 {FocusedCard("[Field] focus 2", "> field ")}", lines);
            // Only one swap is made; every later turn is passed, either by the Cancel presses or
            // by PlayOut.
            Assert.Equal(1, match.Count("P0 swaps "));
            // One hand menu for each of the user's seven turns (the extra turn included), none again on backing out.
            Assert.Equal(7, match.Count("[Hand] open"));
            // Two field menus: the swap and the one backed out of.
            Assert.Equal(2, match.Count("[Field] open"));
        }

        [Fact]
        public async Task TutorialTurnsCannotPassAndTheExtraTurnSkillAddsALastRoundTurn()
        {
            var skills = new ILeaderSkillMaster[] { new ExtraTurnLeaderSkillMaster(), new ScoreModifierLeaderSkillMaster(Match.Monkey, 1.5f) };
            // With only monkeys no swap scores more, so the computer would pass wherever it may.
            using var match = new Match(-1, Match.Deck(36, 0, 0, 0), skills, isTutorial: true);

            await match.Start().WaitAsync(s_Timeout);

            // Tutorial turns cannot pass, so every turn swaps: four turns in each of the first two
            // rounds and five in the last, with the extra turn.
            Assert.Equal(4 + 4 + 5, match.Count("field slot "));
            // As in the first test: the deal, each turn and the finish, so 1 + 4 + 1 and then 1 +
            // 5 + 1 in the last round.
            Assert.Equal(6 + 6 + 7, match.Count("score: "));
            Assert.Equal(4, match.Count("camera -> "));
        }

        /// <summary>
        /// A one-argument condition used only to query the context.
        /// </summary>
        private sealed class Condition : ITopicConditionElement
        {
            public Condition(ConditionType type, int arg)
            {
                Type = type;
                ArgList = new[] { arg };
            }

            public ConditionType Type { get; }
            public IReadOnlyList<int> ArgList { get; }
        }

        /// <summary>The console view without its talk UI, so the test alone ticks and refreshes the topics.</summary>
        private sealed class QuietTalkSituationView : ConsoleSituationView, ITalkableStateView
        {
            /// <summary>
            /// Naming the interface again on the derived class re-maps its member, so calls through
            /// ITalkableStateView reach this empty body and not the base method.
            /// </summary>
            void ITalkableStateView.SetTalkableState(ITalkableState state)
            {
            }
        }

        [Theory]
        [InlineData(0, ConditionType.BoardGamePlayerScoreAhead)]
        [InlineData(1, ConditionType.BoardGamePlayerScoreBehind)]
        public void TopicConditionsFollowTheMatch(int userSkillIndex, ConditionType scorePosition)
        {
            // With an all-monkey deck both seats score alike until the multiplier applies, so
            // skill 0 (1.5) puts the user ahead and skill 1 (0.5) puts them behind, matching the
            // InlineData pairs.
            var skills = new ILeaderSkillMaster[] { new ScoreModifierLeaderSkillMaster(Match.Monkey, 1.5f), new ScoreModifierLeaderSkillMaster(Match.Monkey, 0.5f) };
            using var match = new Match(0, Match.Deck(36, 0, 0, 0), skills, situationView: new QuietTalkSituationView());
            var context = match.Controller.TopicConditionContext;
            // Conditions without an argument are queried with 0.
            bool Accepted(ConditionType type, int arg = 0) => context.IsAccepted(new Condition(type, arg));

            // The start condition is already accepted before the run begins.
            Assert.True(Accepted(ConditionType.BoardGameStart));
            match.Start();
            for (var i = 0; i < userSkillIndex; i++) match.Press(Right);
            match.Press(Decide);

            // A Press returns only once a menu takes the key, so this waits for the user's first
            // hand menu before the checks.
            match.Press(Left);
            Assert.True(Accepted(ConditionType.BoardGameRoundStart, 1));
            Assert.True(Accepted(ConditionType.BoardGameHandOpened));
            Assert.True(Accepted(ConditionType.BoardGamePlayerScoreEven));

            // A hand slot and then a field slot are chosen, making a swap; Left then waits for the
            // next user menu.
            match.Press(Decide);
            match.Press(Decide);
            match.Press(Left);
            Assert.True(Accepted(ConditionType.BoardGamePlayerCardChanged));
            // During that wait the opponent either swapped or made its leader-skill motion.
            Assert.True(Accepted(ConditionType.BoardGameOpponentCardChanged) || Accepted(ConditionType.BoardGameLeaderSkillMotionOpponent));
            // Half a second on the context's clock is enough for both flags to clear.
            context.AdvanceTime(0.5f);
            Assert.False(Accepted(ConditionType.BoardGamePlayerCardChanged));
            Assert.False(Accepted(ConditionType.BoardGameOpponentCardChanged) || Accepted(ConditionType.BoardGameLeaderSkillMotionOpponent));

            // Pass on into the second round, until the first round's stocks are scored.
            match.Press(Cancel);
            match.Press(Cancel);
            match.Press(Left);
            Assert.True(Accepted(scorePosition));

            match.PlayOut();
            Assert.True(Accepted(ConditionType.BoardGameFinish));
            Assert.True(Accepted(ConditionType.BoardGameScoreCalculated));
            Assert.True(Accepted(ConditionType.BoardGameRoundFinishStart, 3));
            // Refreshing clears the one-off game conditions, while the score position stays
            // accepted.
            context.RefreshTrigger();
            Assert.False(Accepted(ConditionType.BoardGameFinish) || Accepted(ConditionType.BoardGameStart) || Accepted(ConditionType.BoardGameScoreCalculated));
            Assert.True(Accepted(scorePosition));
        }
    }
}
