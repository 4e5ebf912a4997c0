/*
 * Gives a scratch copy of a game situation on which one card swap can be tried and scored without
 * touching the live model. The constructor copies the field cards and each player's hand and stock
 * into new arrays, while the card objects and the score calculator are shared by reference.
 * ChangeCard swaps one field slot with one hand slot, and both agents then ask the copy for this
 * player's progressing score.
 */
using System.Collections.Generic;
using System.Linq;
using Fensalix.BoardGame.Animals.Model;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>予測用ゲーム状況モデル</summary>
    internal class PredictableSituationModel : ISituationModel
    {
        private class FieldModel : IFieldModel
        {
            public IReadOnlyList<ICardModel> CardList => m_CardList;
            private ICardModel[] m_CardList;

            public FieldModel(IFieldModel origin)
            {
                // ToArray gives the copy its own array, so SetCard changes only the copy's slot
                // layout and not the original field.
                m_CardList = origin.CardList.ToArray();
            }

            public void SetCard(int index, ICardModel cardModel)
            {
                m_CardList[index] = cardModel;
            }
        }

        private class PlayerModel : IPlayerModel
        {
            public IReadOnlyList<ICardModel> HandList => m_HandList;
            public IReadOnlyList<ICardModel> StockList => m_StockList;

            public PlayerModel(IPlayerModel origin)
            {
                m_HandList = origin.HandList.ToArray();
                m_StockList = origin.StockList.ToArray();
            }
            
            private ICardModel[] m_HandList;
            private ICardModel[] m_StockList;
            
            public void SetHandCard(int index, ICardModel cardModel)
            {
                m_HandList[index] = cardModel;
            }
        }

        public IFieldModel Field => m_FieldModel;
        public IReadOnlyList<IPlayerModel> PlayerList => m_PlayerList;

        public IScoreCalculator ScoreCalculator { get; }

        // 使わないやつは null を返す
        public IDeckModel Deck => null;
        /// <summary>
        /// Deck and the action stream are not modelled, so anything reading them from a copy gets
        /// null.
        /// </summary>
        public System.IObservable<IPlayerAction> PlayerActed => null;

        private FieldModel m_FieldModel;
        private PlayerModel[] m_PlayerList;
        
        public PredictableSituationModel(ISituationModel origin)
        {
            m_FieldModel = new FieldModel(origin.Field);
            m_PlayerList = new PlayerModel[origin.PlayerList.Count];

            for (int i = 0; i < m_PlayerList.Length; i++)
            {
                m_PlayerList[i] = new PlayerModel(origin.PlayerList[i]);
            }
            
            ScoreCalculator = origin.ScoreCalculator;
        }

        /// <summary>カードチェンジ</summary>
        public void ChangeCard(int fieldCardIndex, int playerIndex, int playerHandIndex)
        {
            // Both cards are read before either write, so neither card is lost: field slot 2
            // holding A and hand slot 0 holding B end up holding B and A.
            var fieldCard = m_FieldModel.CardList[fieldCardIndex];
            var handCard = m_PlayerList[playerIndex].HandList[playerHandIndex];

            m_PlayerList[playerIndex].SetHandCard(playerHandIndex, fieldCard);
            m_FieldModel.SetCard(fieldCardIndex, handCard);
        }
    }
}
