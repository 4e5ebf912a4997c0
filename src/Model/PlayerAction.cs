/*
 * PlayerActionFactory builds player actions, and Execute applies them: it changes the controllable
 * model, then publishes the action on the model's PlayerActed stream so observers see the finished
 * move. A card change swaps one hand slot with one field slot and keeps both moved cards for later
 * readers. A pass changes nothing but is still published. Actions hold only the player and slot
 * indices until Execute runs.
 */
namespace Fensalix.BoardGame.Animals.Model
{
    public interface IPlayerAction
    {
        int PlayerIndex { get; }
    }

    public interface IExecutablePlayerAction : IPlayerAction
    {
        /// <summary>Applies the action to the model and publishes it on PlayerActed.</summary>
        void Execute(IControllableSituationModel model);
    }

    /// <summary>
    /// 手札と場札の交換。CardFromHand / CardFromField are the cards that moved, known once executed.
    /// </summary>
    public interface IPlayerActionChangeCard : IPlayerAction
    {
        ICardModel CardFromHand { get; }
        ICardModel CardFromField { get; }
        int HandSlotIndex { get; }
        int FieldSlotIndex { get; }
    }

    /// <summary>手札全交換</summary>
    public interface IPlayerActionChangeAll : IPlayerAction
    {
    }

    /// <summary>パス</summary>
    public interface IPlayerActionPass : IPlayerAction
    {
    }

    public static class PlayerActionFactory
    {
        public static IExecutablePlayerAction CreateChangeCard(int playerIndex, int handSlotIndex, int fieldSlotIndex)
        {
            return new ChangeCardAction(playerIndex, handSlotIndex, fieldSlotIndex);
        }

        public static IExecutablePlayerAction CreatePass(int playerIndex)
        {
            return new PassAction(playerIndex);
        }
    }

    internal sealed class ChangeCardAction : IExecutablePlayerAction, IPlayerActionChangeCard
    {
        public ChangeCardAction(int playerIndex, int handSlotIndex, int fieldSlotIndex)
        {
            PlayerIndex = playerIndex;
            HandSlotIndex = handSlotIndex;
            FieldSlotIndex = fieldSlotIndex;
        }

        public int PlayerIndex { get; }
        public int HandSlotIndex { get; }
        public int FieldSlotIndex { get; }
        public ICardModel CardFromHand { get; private set; }
        public ICardModel CardFromField { get; private set; }

        /// <summary>The hand slot and the field slot swap their cards.</summary>
        public void Execute(IControllableSituationModel model)
        {
            var hand = model.GetHandCards(PlayerIndex);
            // Both cards are read before either slot is written, because assigning first would
            // lose one of them; an out-of-range slot makes the list indexer throw before the model
            // changes.
            CardFromHand = hand[HandSlotIndex];
            CardFromField = model.FieldCards[FieldSlotIndex];

            hand[HandSlotIndex] = CardFromField;
            model.FieldCards[FieldSlotIndex] = CardFromHand;
            // Publishing comes last, so subscribers see the swapped slots and can already read
            // CardFromHand and CardFromField.
            model.PublishPlayerAction(this);
        }
    }

    internal sealed class PassAction : IExecutablePlayerAction, IPlayerActionPass
    {
        public PassAction(int playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public int PlayerIndex { get; }

        /// <summary>Nothing moves.</summary>
        public void Execute(IControllableSituationModel model)
        {
            // A pass is published too, so observers of PlayerActed learn of it like any other
            // action.
            model.PublishPlayerAction(this);
        }
    }
}
