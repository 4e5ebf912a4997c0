/*
 * Creates a card view for each card in play at round start: first every hand card, in player
 * order, and then every field card. Cards in a player's stock list get no view here.
 */
using Fensalix.BoardGame.Animals.View;
using HeavisideCreations.UI;
using Cysharp.Threading.Tasks;
using Fensalix.BoardGame.Animals.Model;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    static class ICardViewCollectionExtensions
    {
        /// <summary>ラウンド開始時のカードビュー生成</summary>
        public static void StartRound(this ICardViewCollection cardViewCollection, ISituationModel model)
        {
            for (int i = 0; i < model.PlayerList.Count; i++)
            {
                IPlayerModel player = model.PlayerList[i];
                
                for (int j = 0; j < player.HandList.Count; j++)
                {
                    // 手札
                    cardViewCollection.CreateCardView(player.HandList[j]);
                }
            }

            for (int i = 0; i < model.Field.CardList.Count; i++)
            {
                // 場札
                cardViewCollection.CreateCardView(model.Field.CardList[i]);
            }
        }
    }
}
