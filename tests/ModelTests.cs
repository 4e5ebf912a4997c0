/*
 * Unit tests of the model and its factories, run without a controller or views. They cover the
 * score rules with leader-skill multipliers, the dealing and stocking done by rounds, slot
 * selection and the pass flag on turns, the swap and pass actions with their PlayerActed events,
 * and the progressing score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fensalix.BoardGame.Animals.Controller;
using Fensalix.BoardGame.Animals.Model;
using Xunit;

namespace Fensalix.BoardGame.Animals.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Unlike the computer-player tests, no seed is set, so these tests depend only on counts
        /// and positions, not on which cards are dealt.
        /// </summary>
        private static IControllableSituationModel Deal(ICardModelMaster[] deck)
        {
            var model = SituationModelFactory.CreateSituation(new SituationModelArgs { DeckCards = deck, ScoreCalculator = ScoreCalculatorFactory.GetScoreCalculator() });
            RoundFactory.CreateRound(1).StartRound(model, 4);
            return model;
        }

        [Fact]
        public void SetBonusesCountOnceAndLeaderSkillsMultiplyThemTruncated()
        {
            var calculator = ScoreCalculatorFactory.GetScoreCalculator();
            // Multipliers go to players 1 and 2; players 0 and 3 keep the plain rules.
            calculator.SetLeaderSkill(1, new ScoreModifierLeaderSkillMaster(Match.Monkey, 1.2f));
            calculator.SetLeaderSkill(2, new ScoreModifierLeaderSkillMaster(Match.Insect, 1.5f));

            var score = calculator.Calculate(new IEnumerable<ICardModelMaster>[]
            {
                Match.Deck(3, 4, 5, 7),
                Match.Deck(9, 3, 0, 0),
                Match.Deck(0, 4, 0, 0),
                Match.Deck(2, 3, 4, 6),
            });

            // Player 0 shows the base bonuses: 3 monkeys give 4, 4 insects give 6, 5 moles give 8
            // and 7 falcons give 14. Player 1's 9 monkeys still give 4 once, and 4 × 1.2 = 4.8 is
            // cut to 4; player 2's 6 × 1.5 = 9; player 3 reaches no threshold.
            Assert.Equal(new[] { 4 + 6 + 8 + 14, 4, 9, 0 }, score.PlayerScoreList.Select(player => player.Point));
        }

        [Fact]
        public void RoundsDealDiscardTheOldFieldAndStockHandsInSlotOrder()
        {
            var model = SituationModelFactory.CreateSituation(new SituationModelArgs { DeckCards = Match.Deck(9, 9, 9, 9), ScoreCalculator = ScoreCalculatorFactory.GetScoreCalculator() });
            var round = RoundFactory.CreateRound(1);
            round.StartRound(model, 4);

            var hands = model.PlayerList.Select(player => player.HandList.ToList()).ToList();
            var field = model.Field.CardList.ToList();
            Assert.All(hands, hand => Assert.Equal(4, hand.Count));
            Assert.Equal(4, field.Count);
            // The twelve dealt cards have distinct Index values, even though Deck reuses one
            // master instance per type.
            Assert.Equal(12, hands.SelectMany(hand => hand).Concat(field).Select(card => card.Index).Distinct().Count());
            Assert.Equal(0, round.RoundCount);

            round.FinishRound(model);
            Assert.Equal(1, round.RoundCount);
            // Each stock equals that player's old hand, in slot order.
            Assert.Equal(hands, model.PlayerList.Select(player => player.StockList.ToList()));
            Assert.All(model.PlayerList, player => Assert.Empty(player.HandList));
            // Finishing a round leaves the field in place; only the next deal replaces it.
            Assert.Equal(field, model.Field.CardList);

            RoundFactory.CreateRound(2).StartRound(model, 8);
            Assert.Equal(4, model.Field.CardList.Count);
            // The new field shares no card with the old one, and the stocks are left untouched.
            Assert.Empty(field.Intersect(model.Field.CardList));
            Assert.Equal(hands, model.PlayerList.Select(player => player.StockList.ToList()));
        }

        [Fact]
        public void TurnsOfferEveryExistingSlotAndPassOnlyOutsideTheTutorial()
        {
            var model = Deal(Match.Deck(9, 9, 9, 9));
            var turn = TurnFactory.CreateTurn(model, 1, 0, false);

            Assert.True(turn.IsPassEnabled);
            Assert.False(TurnFactory.CreateTurn(model, 1, 0, true).IsPassEnabled);
            // Only slots 0 to 3 of the four-card hand and field can be selected; -1 and 4 are out
            // of range.
            Assert.Equal(new[] { false, true, true, false }, new[] { -1, 0, 3, 4 }.Select(turn.GetIsHandSlotSelectable));
            Assert.Equal(new[] { false, true, true, false }, new[] { -1, 0, 3, 4 }.Select(turn.GetIsFieldSlotSelectable));
        }

        [Fact]
        public void ChangeCardSwapsTheSlotsPassMovesNothingAndBothArePublished()
        {
            var model = Deal(Match.Deck(9, 9, 9, 9));
            var acted = new List<IPlayerAction>();
            // Every executed action is recorded in order, so the last assertion checks both
            // publishing and order.
            model.PlayerActed.Subscribe(acted.Add);
            var handCard = model.PlayerList[1].HandList[2];
            var fieldCard = model.Field.CardList[3];

            var change = PlayerActionFactory.CreateChangeCard(1, 2, 3);
            change.Execute(model);

            Assert.Same(fieldCard, model.PlayerList[1].HandList[2]);
            Assert.Same(handCard, model.Field.CardList[3]);
            var changed = Assert.IsAssignableFrom<IPlayerActionChangeCard>(change);
            Assert.Same(handCard, changed.CardFromHand);
            Assert.Same(fieldCard, changed.CardFromField);

            // A snapshot of all hands and the field, to show that the pass moves nothing.
            var before = model.PlayerList.SelectMany(player => player.HandList).Concat(model.Field.CardList).ToList();
            var pass = PlayerActionFactory.CreatePass(0);
            pass.Execute(model);
            Assert.Equal(before, model.PlayerList.SelectMany(player => player.HandList).Concat(model.Field.CardList));
            Assert.Equal(new IPlayerAction[] { change, pass }, acted);
        }

        [Fact]
        public void ProgressingScoreAddsOnlyTheGivenPlayersHandToTheResult()
        {
            var model = Deal(Match.Deck(12, 0, 0, 0));

            // The result counts only stocks, which are empty after the first deal.
            Assert.Equal(new[] { 0, 0 }, model.CalculateResult().PlayerScoreList.Select(player => player.Point));
            // With no argument player 0's hand is added, and four monkeys score 4; with 1 only
            // player 1's hand is added.
            Assert.Equal(new[] { 4, 0 }, model.CalculateProgressingScore().PlayerScoreList.Select(player => player.Point));
            Assert.Equal(new[] { 0, 4 }, model.CalculateProgressingScore(1).PlayerScoreList.Select(player => player.Point));
        }
    }
}
