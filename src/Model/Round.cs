namespace Fensalix.BoardGame.Animals.Model
{
    public interface IControllableRound
    {
        /// <summary>終了したラウンド数。FinishRound の後はこのラウンドのインデックス。</summary>
        int RoundCount { get; }

        /// <summary>
        /// Discards the old field, deals each player's hand, then the field. turnCount is the
        /// controller's round index times the turns of a round; these rules do not use it.
        /// </summary>
        void StartRound(IControllableSituationModel model, int turnCount);

        /// <summary>Moves each hand onto the end of its stock; the field stays for the views.</summary>
        void FinishRound(IControllableSituationModel model);
    }

    public static class RoundFactory
    {
        public static IControllableRound CreateRound(int roundIndex)
        {
            return new Round(roundIndex);
        }
    }

    internal sealed class Round : IControllableRound
    {
        private const int c_HandCardCount = 4;
        private const int c_FieldCardCount = 4;

        private readonly int m_RoundIndex;

        public Round(int roundIndex)
        {
            m_RoundIndex = roundIndex;
            RoundCount = roundIndex - 1;
        }

        public int RoundCount { get; private set; }

        public void StartRound(IControllableSituationModel model, int turnCount)
        {
            model.FieldCards.Clear();

            for (var player = 0; player < model.PlayerList.Count; player++)
            {
                var hand = model.GetHandCards(player);
                for (var i = 0; i < c_HandCardCount; i++)
                {
                    hand.Add(model.DrawCard());
                }
            }

            for (var i = 0; i < c_FieldCardCount; i++)
            {
                model.FieldCards.Add(model.DrawCard());
            }
        }

        public void FinishRound(IControllableSituationModel model)
        {
            for (var player = 0; player < model.PlayerList.Count; player++)
            {
                var hand = model.GetHandCards(player);
                var stock = model.GetStockCards(player);
                foreach (var card in hand)
                {
                    stock.Add(card);
                }
                hand.Clear();
            }

            RoundCount = m_RoundIndex;
        }
    }
}
