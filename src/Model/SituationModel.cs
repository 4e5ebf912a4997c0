/*
 * Holds the game state: a field, two players each with a hand and a stock, a deck, and a stream of
 * player actions. The factory turns each master into a card indexed by its place in the list,
 * shuffles the cards and builds the model. Rounds and actions then move cards through the IList
 * accessors, while readers get read-only views of the same lists, so they see every change at
 * once. Cards leave the deck only through DrawCard, from the front, and executed actions are
 * announced through PublishPlayerAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Fensalix.BoardGame.Animals.Model
{
    public interface IFieldModel
    {
        IReadOnlyList<ICardModel> CardList { get; }
    }

    public interface IPlayerModel
    {
        IReadOnlyList<ICardModel> HandList { get; }
        IReadOnlyList<ICardModel> StockList { get; }
    }

    /// <summary>山札。</summary>
    public interface IDeckModel
    {
    }

    /// <summary>
    /// ゲーム状況。
    /// </summary>
    public interface ISituationModel
    {
        IFieldModel Field { get; }
        IReadOnlyList<IPlayerModel> PlayerList { get; }
        IScoreCalculator ScoreCalculator { get; }
        IDeckModel Deck { get; }
        /// <summary>Every executed player action.</summary>
        IObservable<IPlayerAction> PlayerActed { get; }
    }

    /// <summary>
    /// The situation as rounds and actions change it.
    /// </summary>
    public interface IControllableSituationModel : ISituationModel
    {
        /// <summary>場札（スロット順）</summary>
        IList<ICardModel> FieldCards { get; }

        /// <summary>手札（スロット順）</summary>
        IList<ICardModel> GetHandCards(int playerIndex);

        IList<ICardModel> GetStockCards(int playerIndex);

        /// <summary>Takes the top card of the deck.</summary>
        ICardModel DrawCard();

        void PublishPlayerAction(IPlayerAction action);
    }

    public sealed class SituationModelArgs
    {
        /// <summary>One card is made of each master; its Index is its place here.</summary>
        public IEnumerable<ICardModelMaster> DeckCards { get; set; }

        public IScoreCalculator ScoreCalculator { get; set; }
    }

    public static class SituationModelFactory
    {
        private const int c_PlayerCount = 2;

        /// <summary>Two players with empty hands and stocks, an empty field and a shuffled deck.</summary>
        public static IControllableSituationModel CreateSituation(SituationModelArgs args)
        {
            // Indices are fixed before shuffling, so a card's Index is its place in DeckCards, not
            // its place in the deck; with the example's 36 masters they run from 0 to 35.
            var cards = args.DeckCards.Select((master, index) => (ICardModel)new CardModel(index, master)).ToList();

            // Fisher–Yates shuffle: each step swaps position i with a position from 0 to i
            // inclusive, which is why the bound passed to the int overload of
            // UnityEngine.Random.Range is i + 1 (its upper bound is exclusive); with fewer than
            // two cards nothing moves.
            for (var i = cards.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                (cards[i], cards[j]) = (cards[j], cards[i]);
            }

            // The shuffled list itself becomes the deck, so later draws remove cards from it.
            return new SituationModel(c_PlayerCount, cards, args.ScoreCalculator);
        }
    }

    internal sealed class SituationModel : IControllableSituationModel
    {
        private sealed class FieldModel : IFieldModel
        {
            public List<ICardModel> Cards { get; } = new List<ICardModel>();
            public IReadOnlyList<ICardModel> CardList => Cards;
        }

        private sealed class PlayerModel : IPlayerModel
        {
            public List<ICardModel> Hand { get; } = new List<ICardModel>();
            public List<ICardModel> Stock { get; } = new List<ICardModel>();
            public IReadOnlyList<ICardModel> HandList => Hand;
            public IReadOnlyList<ICardModel> StockList => Stock;
        }

        private sealed class DeckModel : IDeckModel
        {
            public DeckModel(List<ICardModel> cards)
            {
                Cards = cards;
            }

            public List<ICardModel> Cards { get; }
        }

        private readonly FieldModel m_Field = new FieldModel();
        private readonly PlayerModel[] m_Players;
        private readonly DeckModel m_Deck;
        /// <summary>
        /// The Subject passes each published action to its current subscribers; anyone subscribing
        /// later does not receive earlier actions.
        /// </summary>
        private readonly Subject<IPlayerAction> m_PlayerActed = new Subject<IPlayerAction>();

        public SituationModel(int playerCount, List<ICardModel> deckCards, IScoreCalculator scoreCalculator)
        {
            // Each player gets separate, empty hand and stock lists.
            m_Players = Enumerable.Range(0, playerCount).Select(_ => new PlayerModel()).ToArray();
            m_Deck = new DeckModel(deckCards);
            ScoreCalculator = scoreCalculator;
        }

        public IFieldModel Field => m_Field;
        public IReadOnlyList<IPlayerModel> PlayerList => m_Players;
        public IScoreCalculator ScoreCalculator { get; }
        public IDeckModel Deck => m_Deck;
        public IObservable<IPlayerAction> PlayerActed => m_PlayerActed;

        /// <summary>
        /// This returns the live list rather than a copy, and Round clears and refills it directly.
        /// </summary>
        public IList<ICardModel> FieldCards => m_Field.Cards;

        public IList<ICardModel> GetHandCards(int playerIndex) => m_Players[playerIndex].Hand;

        public IList<ICardModel> GetStockCards(int playerIndex) => m_Players[playerIndex].Stock;

        public ICardModel DrawCard()
        {
            // An empty deck throws instead of returning null. One Round draws 12 cards (four hand
            // cards for each of two players plus four field cards), so the example's 36 cards last
            // for three rounds.
            if (m_Deck.Cards.Count == 0)
            {
                throw new InvalidOperationException("The deck is empty.");
            }

            // The front of the list is the top of the deck; RemoveAt(0) shifts the rest down, so
            // the next draw returns the next card.
            var card = m_Deck.Cards[0];
            m_Deck.Cards.RemoveAt(0);
            return card;
        }

        public void PublishPlayerAction(IPlayerAction action)
        {
            m_PlayerActed.OnNext(action);
        }
    }
}
