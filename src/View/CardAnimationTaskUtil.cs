using UnityEngine;

namespace Fensalix.BoardGame.Animals.View
{
    /// <summary>
    /// Blend values for the card motions: x is the place along the row of four slots (0 to 1), y the
    /// player, z the stock evenness.
    /// </summary>
    public static class CardAnimationTaskUtil
    {
        private const float c_LastSlot = 3f;

        public static Vector3 GetDealBlendParam(int playerIndex, int index) => new Vector3(index / c_LastSlot, playerIndex, 0);

        public static Vector3 GetFieldBlendParam(int fieldSlot) => new Vector3(fieldSlot / c_LastSlot, 0, 0);

        public static Vector3 GetPutBlendParam(int playerIndex, int fieldSlot) => new Vector3(fieldSlot / c_LastSlot, playerIndex, 0);

        public static Vector3 GetStockBlendParam(int playerIndex, int globalIndex, int semanticEvenness) => new Vector3(globalIndex / c_LastSlot, playerIndex, semanticEvenness);
    }
}
