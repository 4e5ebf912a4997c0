/*
 * Card masters carry only a type, and cards pair a master with an index, so many cards can share
 * one master; the example deck makes nine cards for each type.
 */
namespace Fensalix.BoardGame.Animals.Model
{
    /// <summary>
    /// カードのマスター情報。
    /// </summary>
    public interface ICardModelMaster
    {
        /// <summary>カードの種類（0 から）</summary>
        int Type { get; }
    }

    /// <summary>
    /// 一枚のカード。Index はデッキ内で一意。
    /// </summary>
    public interface ICardModel
    {
        int Index { get; }
        ICardModelMaster Master { get; }
    }

    public sealed class CardModelMaster : ICardModelMaster
    {
        public CardModelMaster(int type)
        {
            Type = type;
        }

        public int Type { get; }
    }

    internal sealed class CardModel : ICardModel
    {
        /// <summary>
        /// The caller picks the index; SituationModelFactory uses the card's place in the deck list
        /// before shuffling.
        /// </summary>
        public CardModel(int index, ICardModelMaster master)
        {
            Index = index;
            Master = master;
        }

        public int Index { get; }
        public ICardModelMaster Master { get; }
    }
}
