/*
 * Tests the computer player's choice of move. Each test deals a first round of four-card hands
 * from a fixed seed, asks the agent at seat 1 for its action, and checks it against one of three
 * expectations: the field slot of its favourite type, the best of the sixteen possible
 * hand-to-field swaps, or a pass. Reseeding Unity's Random before every deal is what the tests
 * rely on to get the same cards from separate deals of one deck, so each candidate swap can be
 * scored on a fresh model.
 */
using System.Linq;
using Fensalix.BoardGame.Animals.Controller;
using Fensalix.BoardGame.Animals.Model;
using UnityEngine;
using Xunit;

namespace Fensalix.BoardGame.Animals.Tests
{
    public class ComputerPlayerTests
    {
        /// <summary>
        /// Passed to UnityEngine.Random.InitState before every deal.
        /// </summary>
        private const int c_Seed = 1;

        private static IControllableSituationModel Deal(ICardModelMaster[] deck)
        {
            UnityEngine.Random.InitState(c_Seed);
            var model = SituationModelFactory.CreateSituation(new SituationModelArgs { DeckCards = deck, ScoreCalculator = ScoreCalculatorFactory.GetScoreCalculator() });
            RoundFactory.CreateRound(1).StartRound(model, 4);
            return model;
        }

        /// <summary>Player 1's move, as the computer at seat 1 decides it.</summary>
        private static IExecutablePlayerAction Decide(IControllableSituationModel model, int favoriteCardType)
        {
            // Scaled Unity time runs a hundred times faster, so any waits the agent measures in
            // scaled time pass quickly.
            Time.timeScale = 100f;
            // With -1 for the user seat, as in the all-computer match, no menus or views are
            // given; the agent for seat 1 is taken.
            var agent = AgentFactory.CreateAgents(2, -1, favoriteCardType, null, null, Vector3.zero, null)[1];
            // The last argument, false, is the non-tutorial case, in which pass stays enabled, so
            // a pass is a possible answer; the test blocks on the result.
            return agent.DetermineInputAsync(model, TurnFactory.CreateTurn(model, 2, 1, false)).AsTask().Result;
        }

        private static int ScoreAfterSwap(ICardModelMaster[] deck, int handSlot, int fieldSlot)
        {
            var model = Deal(deck);
            PlayerActionFactory.CreateChangeCard(1, handSlot, fieldSlot).Execute(model);
            // The progressing score adds only player 1's hand to the stocked result, and the stock
            // is still empty in the first round, so this is the score of the hand after the swap.
            return model.CalculateProgressingScore(1).PlayerScoreList[1].Point;
        }

        [Fact]
        public void TakesTheFirstFieldCardOfItsFavoriteType()
        {
            // Nine falcons: at least one lies on the field, and no swap can reach the falcon bonus.
            var model = Deal(Match.Deck(3, 0, 0, 9));
            // The expected slot is the lowest field index holding a falcon.
            var firstFalconSlot = model.Field.CardList.ToList().FindIndex(card => card.Master.Type == Match.Falcon);

            var change = Assert.IsAssignableFrom<IPlayerActionChangeCard>(Decide(model, Match.Falcon));

            Assert.Equal(firstFalconSlot, change.FieldSlotIndex);
        }

        [Fact]
        public void TakesTheBestScoringSwap()
        {
            var deck = Match.Deck(6, 6, 0, 0);
            var current = Deal(deck).CalculateProgressingScore(1).PlayerScoreList[1].Point;
            // Each pair from 0 to 15 is split into hand slot pair / 4 and field slot pair % 4; for
            // example, 6 gives hand slot 1 and field slot 2.
            var best = Enumerable.Range(0, 16).Max(pair => ScoreAfterSwap(deck, pair / 4, pair % 4));
            // The deck must offer an improving swap, or a pass could not be told apart from the
            // best swap.
            Assert.True(best > current);

            var change = Assert.IsAssignableFrom<IPlayerActionChangeCard>(Decide(Deal(deck), Match.Falcon));

            Assert.Equal(best, ScoreAfterSwap(deck, change.HandSlotIndex, change.FieldSlotIndex));
        }

        [Fact]
        public void PassesWhenNoSwapScoresMore()
        {
            // With twelve monkeys every card has the same type, so no swap can change the score.
            Assert.IsAssignableFrom<IPlayerActionPass>(Decide(Deal(Match.Deck(12, 0, 0, 0)), Match.Falcon));
        }
    }
}
