/*
 * Decides what the current player may choose in a turn. Slot selectability comes from the sizes of
 * that player's hand and of the field when the turn is created, and pass is switched off in
 * tutorial turns. The sizes are copied in, so later changes to the lists do not change a turn that
 * already exists.
 */
namespace Fensalix.BoardGame.Animals.Model
{
    /// <summary>
    /// ターン情報。
    /// </summary>
    public interface ITurn
    {
        bool IsPassEnabled { get; }

        bool GetIsHandSlotSelectable(int slotIndex);

        bool GetIsFieldSlotSelectable(int slotIndex);
    }

    public static class TurnFactory
    {
        /// <summary>
        /// Every hand and field slot that exists is selectable; pass is enabled except in tutorial
        /// turns.
        /// </summary>
        public static ITurn CreateTurn(ISituationModel model, int turnIndex, int playerIndex, bool isTutorial)
        {
            // These rules do not use turnIndex.
            return new Turn(model.PlayerList[playerIndex].HandList.Count, model.Field.CardList.Count, !isTutorial);
        }
    }

    internal sealed class Turn : ITurn
    {
        private readonly int m_HandSlotCount;
        private readonly int m_FieldSlotCount;

        public Turn(int handSlotCount, int fieldSlotCount, bool isPassEnabled)
        {
            m_HandSlotCount = handSlotCount;
            m_FieldSlotCount = fieldSlotCount;
            IsPassEnabled = isPassEnabled;
        }

        public bool IsPassEnabled { get; }

        /// <summary>
        /// With four hand cards, slots 0 to 3 are selectable, while -1 and 4 are not.
        /// </summary>
        public bool GetIsHandSlotSelectable(int slotIndex) => slotIndex >= 0 && slotIndex < m_HandSlotCount;

        public bool GetIsFieldSlotSelectable(int slotIndex) => slotIndex >= 0 && slotIndex < m_FieldSlotCount;
    }
}
