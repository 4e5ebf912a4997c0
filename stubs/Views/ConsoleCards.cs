// Console stand-ins for the card views, stock piles and card animators the engine draws: each
// prints what it is told in one short line; a motion takes a short scaled wait.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using HeavisideCreations.Graphics.Locator;
using HeavisideCreations.Time;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.ConsoleViews
{
    internal static class CardLabel
    {
        private static readonly string[] s_TypeNames = { "Monkey", "Insect", "Mole", "Falcon" };

        public static string Of(ICardModel card) => $"#{card.Index} {s_TypeNames[card.Master.Type]}";
    }

    /// <summary>A named place; bound to another, it follows it.</summary>
    public sealed class ConsoleLocator : ILocator, ILocatorBinder
    {
        private readonly string m_Name;

        public ConsoleLocator(string name)
        {
            m_Name = name;
        }

        public ILocator Target { get; private set; }

        public void Bind(ILocator locator) => Target = locator;

        public void UnBind() => Target = null;

        public override string ToString() => m_Name;
    }

    internal sealed class ConsoleCardView : ICardView
    {
        private readonly ConsoleLocator m_Locator;
        private bool m_IsSelectable = true;

        public ConsoleCardView(ICardModel card)
        {
            m_Locator = new ConsoleLocator(CardLabel.Of(card));
        }

        public ILocatorBinder LocatorBinder => m_Locator;
        public ILocator InstructionLocator => m_Locator;

        public void SetIsSelectable(bool isSelectable) => m_IsSelectable = isSelectable;

        public void SetIsSelected(bool isSelected, bool isHandCard)
        {
            Console.WriteLine($"{(isSelected ? ">" : " ")} {(isHandCard ? "hand " : "field")} {m_Locator}{(m_IsSelectable ? "" : " (not selectable)")}");
        }
    }

    internal sealed class ConsoleCardViewCollection : ICardViewCollection
    {
        private readonly ConcurrentDictionary<int, ConsoleCardView> m_Views = new ConcurrentDictionary<int, ConsoleCardView>();

        public void CreateCardView(ICardModel card) => m_Views[card.Index] = new ConsoleCardView(card);

        public ICardView GetCardView(ICardModel card) => m_Views[card.Index];

        public void DisposeCardView(ICardModel card) => m_Views.TryRemove(card.Index, out _);
    }

    /// <summary>One player's stock: a pile per card type, cards leaning left and right in turn.</summary>
    internal sealed class ConsoleStockView : IStockView
    {
        private readonly int m_PlayerIndex;
        private readonly List<ICardModel> m_Cards = new List<ICardModel>();

        public ConsoleStockView(int playerIndex)
        {
            m_PlayerIndex = playerIndex;
        }

        public int CurrentCount => m_Cards.Count;

        public void AddCard(ICardModel card, out int globalIndex, out int semanticEvenness)
        {
            var pile = card.Master.Type;
            globalIndex = pile;
            semanticEvenness = m_Cards.Count(stocked => stocked.Master.Type == pile) % 2;
            m_Cards.Add(card);
            Console.WriteLine($"P{m_PlayerIndex} stock <- {CardLabel.Of(card)}");
        }
    }

    public sealed class ConsoleCardAnimatorCollection : ICardAnimatorCollection
    {
        private readonly ConsoleCardAnimator[] m_Animators = { new ConsoleCardAnimator(0), new ConsoleCardAnimator(1) };

        public ICardAnimator GetCardAnimator(int playerIndex) => m_Animators[playerIndex];
    }

    /// <summary>One player's card motions; its animator keeps the integer parameters.</summary>
    internal sealed class ConsoleCardAnimator : Animator, ICardAnimator
    {
        private const float c_MotionSeconds = 0.1f;

        private readonly int m_PlayerIndex;

        public ConsoleCardAnimator(int playerIndex)
        {
            m_PlayerIndex = playerIndex;
        }

        public async UniTask PlayAnimation(string name, Action onFinished, CancellationToken cancellationToken = default)
        {
            await Motion($"P{m_PlayerIndex} plays {name}", cancellationToken);
            onFinished?.Invoke();
        }

        public UniTask DeckToField(ILocatorBinder card, Vector3 blend, bool isField, CancellationToken cancellationToken = default)
            => Motion(isField ? $"field <- {card}" : $"P{m_PlayerIndex} dealt {card}", cancellationToken);

        public UniTask MakeHand(ILocatorBinder card, ILocatorBinder[] shiftCards, int index, int slotIndex, int insertSlot, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} hand slot {insertSlot} <- {card}", cancellationToken);

        public UniTask PickFromField(ILocatorBinder card, Vector3 blend, bool isField, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} picks {card}", cancellationToken);

        public UniTask PickFromHand(ILocatorBinder card, int handSlot, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} takes {card} from hand slot {handSlot}", cancellationToken);

        public UniTask Put(ILocatorBinder card, Vector3 blend, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} puts {card}", cancellationToken);

        public UniTask BlankShift(ILocatorBinder[] shiftCards, int fromSlot, int toSlot, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} shifts hand slots {fromSlot}..{toSlot}", cancellationToken);

        public UniTask Insert(ILocatorBinder card, int handSlot, CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} hand slot {handSlot} <- {card}", cancellationToken);

        public UniTask Slide(ILocatorBinder card, int fieldSlot, CancellationToken cancellationToken = default)
            => Motion($"field slot {fieldSlot} <- {card}", cancellationToken);

        public UniTask ChangeCard(ILocatorBinder putCard, ILocatorBinder pickCard, ILocatorBinder[] shiftCards, int handSlot, int fieldSlot, int insertSlot,
                                  CancellationToken cancellationToken = default)
            => Motion($"P{m_PlayerIndex} swaps hand slot {handSlot} {putCard} <-> field slot {fieldSlot} {pickCard}", cancellationToken);

        public UniTask CleanupField(ILocatorBinder[] fieldCards, CancellationToken cancellationToken = default)
            => Motion($"field cleared: {string.Join(", ", fieldCards.Select(card => card.ToString()))}", cancellationToken);

        private async UniTask Motion(string line, CancellationToken cancellationToken)
        {
            Console.WriteLine(line);
            await TimerFactory.WaitWithUnityTime(c_MotionSeconds, this, cancellationToken);
        }
    }
}
