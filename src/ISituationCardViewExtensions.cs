/*
 * Drives the card animations for dealing, building hands, exchanging cards, stocking and clearing
 * the field. It reads card order from the game models and looks up each card's view through
 * CardViewCollection. DealHand shuffles where player 0's cards land and returns that order, and
 * MakeHand uses it to insert each card so the on-screen hand ends in model order. Player 0 is
 * animated with GetCardAnimator, which takes shift targets in one call; other players use
 * GetCardAnimator_Old with separate pick, shift and insert steps. Every awaited step is followed
 * by a cancellation check that skips the remaining steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Cysharp.Threading.Tasks;
using HeavisideCreations.Graphics.Locator;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal static class ISituationCardViewExtensions
    {
        /// <summary>
        /// Returns null when cancelled, otherwise the permutation of 0..3 used for player 0;
        /// dealtSlots[k] is the HandList position of the k-th card dealt to player 0.
        /// </summary>
        public static async UniTask<IReadOnlyList<int>> DealHand(this ISituationCardView view, IReadOnlyList<IPlayerModel> players, CancellationToken cancellationToken = default)
        {
            // 配られた手札をランダムに並び替える
            var dealtSlots = new[] { 0, 1, 2, 3 }.OrderBy(_ => Guid.NewGuid()).ToArray();

            // The loop length comes from player 0's hand but also indexes player 1's hand and the
            // four-element shuffle, so player 0 may hold at most four cards and player 1 at least
            // as many as player 0.
            for (var index = 0; index < players[0].HandList.Count; ++index)
            {
                // Player 1 gets each round's card first, in HandList order; player 0 then gets
                // HandList[dealtSlots[index]], so its cards leave the deck in shuffled order.
                await view.GetCardAnimator_Old(1).DeckToField(view.CardViewCollection.GetCardView(players[1].HandList[index]).LocatorBinder, CardAnimationTaskUtil.GetDealBlendParam(1, index), false, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return null;
                await view.GetCardAnimator_Old(0).DeckToField(view.CardViewCollection.GetCardView(players[0].HandList[dealtSlots[index]]).LocatorBinder, CardAnimationTaskUtil.GetDealBlendParam(0, index), false, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return null;
            }

            return dealtSlots;
        }
        
        public static async UniTask DealField(this ISituationCardView view, IFieldModel field, CancellationToken cancellationToken = default)
        {
            for (var index = 0; index < field.CardList.Count; ++index)
            {
                // Field cards pass true as the third argument where hand deals pass false, and the
                // blend parameter is chosen by field position.
                await view.GetCardAnimator_Old(0).DeckToField(view.CardViewCollection.GetCardView(field.CardList[index]).LocatorBinder, CardAnimationTaskUtil.GetFieldBlendParam(index), true, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
            }
        }
        
        /// <summary>
        /// dealtSlots is expected to be the array DealHand returned; with null, cards are placed
        /// left to right with no shifting and handSlot is never updated.
        /// </summary>
        public static async UniTask MakeHand(this ISituationCardView view, int playerIndex, IPlayerModel player, IReadOnlyList<int> dealtSlots = null, CancellationToken cancellationToken = default)
        {
            if (playerIndex == 0)
            {
                var animator = view.GetCardAnimator(playerIndex);
                // handSlot[p] holds the HandList position of the card shown at hand position p, or
                // -1 while empty; it stays sorted, so each new card is one insertion-sort step.
                var handSlot = new[] { -1, -1, -1, -1 };

                for (var index = 0; index < player.HandList.Count; ++index)
                {
                    // dealtIndexが渡されていない（手札4枚交換）なら並ばないのでindexを使用
                    var addedCardSlotIndex = dealtSlots != null ? dealtSlots[index] : index;
                    var cardView = view.CardViewCollection.GetCardView(player.HandList[addedCardSlotIndex]);
                    // DOTween複数ブランクシフト用に他カードのLocatorBinderをnullで配列を作る
                    ILocatorBinder[] locatorBinders = new ILocatorBinder[4];
                    // slotIndex stays the deal order while insertSlot may move left; both are
                    // passed to the animator.
                    var slotIndex = index;
                    var insertSlot = index;
                    if (dealtSlots != null)
                    {
                        // Only positions 0..index-1 are filled here, so the scan never compares
                        // against -1; it finds the first shown card with a larger HandList
                        // position, and the new card goes there.
                        for (var i = 0; i < index; i++)
                        {
                            // 既にカードが入っているスロットより配られたindexのほうが小さいなら
                            if (dealtSlots[index] < handSlot[i])
                            {
                                // 配られたindexのほうが小さいと確定した時点でスロットにカードを入れるループを終了
                                insertSlot = i;
                                // 配列の0番目から「元いた場所（先頭）」から「挿入場所」まで間の要素のLocatorBinderを入れる
                                for (var j = 0; j < 4; j++)
                                {
                                    // Positions i..index-1 are the cards that move one slot right;
                                    // their binders are read from handSlot before the shift loop
                                    // below changes it, so this order must be kept.
                                    if (j >= i && j < index)
                                    {
                                        locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[handSlot[j]]).LocatorBinder;
                                    }
                                    else
                                    {
                                        // ブランクシフトするのに必要のないカードにnullを入れて他のカードのシフトが始まらないようにする
                                        locatorBinders[j] = null;
                                    }
                                }

                                // Shifts from the back so no entry is overwritten before it is
                                // copied. Trace with dealtSlots [2,0,3,1]: handSlot becomes [2],
                                // [0,2], [0,2,3], [0,1,2,3]; on the last step i is 1 and
                                // binders[1], binders[2] hold the cards at HandList 2 and 3.
                                for (var j = index; j >= i + 1; --j)
                                {
                                    handSlot[j] = handSlot[j - 1];
                                }
                                break;
                            }
                        }
                        // When no larger card was found, insertSlot keeps index and the card is
                        // appended after the filled positions.
                        handSlot[insertSlot] = dealtSlots[index];
                    }
                    // The player 0 animator receives the shift binders together with the
                    // placement, so shifting and inserting run in one call.
                    await animator.MakeHand(cardView.LocatorBinder, locatorBinders, index, slotIndex, insertSlot, cancellationToken);
                    if (cancellationToken.IsCancellationRequested) return;
                }
            }
            else
            {
                var animator = view.GetCardAnimator_Old(playerIndex);
                var handSlot = new[] { -1, -1, -1, -1 };

                for (var index = 0; index < player.HandList.Count; ++index)
                {
                    var dealtCardSlotIndex = dealtSlots != null ? dealtSlots[index] : index;
                    var cardView = view.CardViewCollection.GetCardView(player.HandList[dealtCardSlotIndex]);
                    // COMから見てDOTween複数ブランクシフト用に他カードのLocatorBinderをnullで配列を作る
                    ILocatorBinder[] locatorBinders = new ILocatorBinder[4];
                    // Other players lift the dealt card first, then shift, then insert, as three
                    // separate awaited steps.
                    await animator.PickFromField(cardView.LocatorBinder, CardAnimationTaskUtil.GetDealBlendParam(playerIndex, index), false, cancellationToken);
                    if (cancellationToken.IsCancellationRequested) return;
                    var insertSlot = index;
                    if (dealtSlots != null)
                    {
                        for (var i = 0; i < index; ++i)
                        {
                            // 既にカードが入っているスロットより配られたindexのほうが小さいなら
                            if (dealtSlots[index] < handSlot[i])
                            {
                                insertSlot = i;
                                // 配列の0番目から「元いた場所（先頭）」から「挿入場所」まで間の要素のLocatorBinderを入れる
                                for (var j = 0; j < 4; j++)
                                {
                                    if (j >= i && j < index)
                                    {
                                        locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[handSlot[j]]).LocatorBinder;
                                    }
                                    else
                                    {
                                        // ブランクシフトするのに必要のないカードにnullを入れて他のカードのシフトが始まらないようにする
                                        locatorBinders[j] = null;
                                    }
                                }
                                // The shown cards are shifted on screen before handSlot is updated
                                // and before Insert, opening the gap at position i.
                                await animator.BlankShift(locatorBinders, index, i, cancellationToken);
                                if (cancellationToken.IsCancellationRequested) return;
                                for (var j = index; j >= i + 1; --j)
                                {
                                    handSlot[j] = handSlot[j - 1];
                                }
                                break;
                            }
                        }
                        handSlot[insertSlot] = dealtSlots[index];
                    }
                    // insertSlot is still index when no shift was needed.
                    await animator.Insert(cardView.LocatorBinder, insertSlot, cancellationToken);
                    if (cancellationToken.IsCancellationRequested) return;
                }
            }
        }
        
        /// <summary>
        /// For player 0 the exchange is one animator call; for others it is pick from hand, put on
        /// field, pick from field, an optional shift, insert, then a slide of the card that was put
        /// down.
        /// </summary>
        public static async UniTask ChangeCard(this ISituationCardView view, IPlayerModel player, IPlayerActionChangeCard changeAction, CancellationToken cancellationToken = default)
        {
            var animator = changeAction.PlayerIndex == 0 ? view.GetCardAnimator(changeAction.PlayerIndex) : view.GetCardAnimator_Old(changeAction.PlayerIndex);

            var putCardView = view.CardViewCollection.GetCardView(changeAction.CardFromHand);
            var pickCardView = view.CardViewCollection.GetCardView(changeAction.CardFromField);

            if (changeAction.PlayerIndex == 0)
            {
                // DOTween複数ブランクシフト用に他カードのLocatorBinderをnullで配列を作る
                ILocatorBinder[] locatorBinders = new ILocatorBinder[player.HandList.Count];
                // By default the picked card takes the slot of the card given away.
                var insertSlot = changeAction.HandSlotIndex;
                // 「森の神様」（カードが捨て札に飛ばない）のために特殊な配置になっている場合
                for (var i = 0; i < player.HandList.Count; ++i)
                {
                    // ...すなわち、捨てるカードを交換に出すカードよりスロットの大きい位置に出す場合
                    if (player.HandList[i].Index == changeAction.CardFromField.Index && i != changeAction.HandSlotIndex)
                    {
                        for (var j = 0; j < player.HandList.Count; j++)
                        {
                            // 交換に出すカードが捨てるカードより左側にあったら左側にずらす,そうでないなら右側にずらす
                            if (i < changeAction.HandSlotIndex && j >= i && j < changeAction.HandSlotIndex)
                            {
                                // Example: HandSlotIndex 3 and a match at i 1 give binders[1] =
                                // HandList[2] and binders[2] = HandList[3], the rest null, and
                                // insertSlot 1.
                                locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[j + 1]).LocatorBinder;
                            }
                            else if (changeAction.HandSlotIndex < i && j > changeAction.HandSlotIndex && j <= i)
                            {
                                // Mirror case: HandSlotIndex 1 and a match at i 3 give binders[2]
                                // = HandList[1] and binders[3] = HandList[2].
                                locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[j - 1]).LocatorBinder;
                            }
                            else
                            {
                                // ブランクシフトするのに必要のないカードにnullを入れて他のカードのシフトが始まらないようにする
                                locatorBinders[j] = null;
                            }
                        }
                        insertSlot = i;
                        break;
                    }
                }
                // Both slot indices, insertSlot and the shift binders go to a single animator
                // call.
                await animator.ChangeCard(putCardView.LocatorBinder, pickCardView.LocatorBinder, locatorBinders, changeAction.HandSlotIndex, changeAction.FieldSlotIndex, insertSlot, cancellationToken);
            }
            else
            {
                await animator.PickFromHand(putCardView.LocatorBinder, changeAction.HandSlotIndex, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
                await animator.Put(putCardView.LocatorBinder, CardAnimationTaskUtil.GetPutBlendParam(changeAction.PlayerIndex, changeAction.FieldSlotIndex), cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
                await animator.PickFromField(pickCardView.LocatorBinder, CardAnimationTaskUtil.GetFieldBlendParam(changeAction.FieldSlotIndex), true, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;

                var insertSlot = changeAction.HandSlotIndex;
                // 「森の神様」（カードが捨て札に飛ばない）のために特殊な配置になっている場合
                for (var i = 0; i < player.HandList.Count; ++i)
                {
                    // ...すなわち、捨てるカードを交換に出すカードよりスロットの大きい位置に出す場合
                    if (player.HandList[i].Index == changeAction.CardFromField.Index && i != changeAction.HandSlotIndex)
                    {
                        ILocatorBinder[] locatorBinders = new ILocatorBinder[player.HandList.Count];
                        for (var j = 0; j < player.HandList.Count; ++j)
                        {
                            // 交換に出すカードが捨てるカードより左側にあったら左側にずらす,そうでないなら右側にずらす
                            if (i < changeAction.HandSlotIndex && j >= i && j < changeAction.HandSlotIndex)
                            {
                                locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[j + 1]).LocatorBinder;
                            }
                            else if (changeAction.HandSlotIndex < i && j > changeAction.HandSlotIndex && j <= i)
                            {
                                locatorBinders[j] = view.CardViewCollection.GetCardView(player.HandList[j - 1]).LocatorBinder;
                            }
                            else
                            {
                                // ブランクシフトするのに必要のないカードにnullを入れて他のカードのシフトが始まらないようにする
                                locatorBinders[j] = null;
                            }
                        }
                        // The shift is awaited with the default token, so the caller's token
                        // cannot stop it; cancellation is checked only after it ends.
                        await animator.BlankShift(locatorBinders, changeAction.HandSlotIndex, i, default);
                        if (cancellationToken.IsCancellationRequested) return;
                        insertSlot = i;
                        break;
                    }
                }

                // The picked card enters the hand before the given card's Slide, which also runs
                // with the default token.
                await animator.Insert(pickCardView.LocatorBinder, insertSlot, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
                await animator.Slide(putCardView.LocatorBinder, changeAction.FieldSlotIndex, default);
                if (cancellationToken.IsCancellationRequested) return;
            }
        }
        
        /// <summary>
        /// Only cards past stockView.CurrentCount are new; each is registered with stockView, which
        /// returns the global index and evenness value used to place it.
        /// </summary>
        public static async UniTask StockHand(this ISituationCardView view, int playerIndex, IPlayerModel player, IStockView stockView, CancellationToken cancellationToken = default)
        {
            if (playerIndex == 0)
            {
                var animator = view.GetCardAnimator(playerIndex);
                var localIndexToGlobalInfoMap = new List<KeyValuePair<int, (int SemanticEvenness, ILocatorBinder LocatorBinder)>>();

                // The start is read once, so the range does not move even if AddCard changes
                // CurrentCount during the loop.
                for (var cardIndex = stockView.CurrentCount; cardIndex < player.StockList.Count; ++cardIndex)
                {
                    var card = player.StockList[cardIndex];
                    var cardView = view.CardViewCollection.GetCardView(card);
                    stockView.AddCard(card, out var globalIndex, out var semanticEvenness);
                    localIndexToGlobalInfoMap.Add(new KeyValuePair<int, (int SemanticEvenness, ILocatorBinder LocatorBinder)>(globalIndex, (semanticEvenness, cardView.LocatorBinder)));
                }

                // ToLookup groups cards by global index, so cards sharing an index are handed over
                // together. This per-card animation is started without awaiting, and the method
                // finishes when the "HandToStock" animation below ends.
                view.PlayHandToStockAnimation(playerIndex, localIndexToGlobalInfoMap.ToLookup(pair => pair.Key, pair => pair.Value), cancellationToken).Forget();

                await animator.PlayAnimation("HandToStock", null, cancellationToken);
            }
            else
            {
                var animator = view.GetCardAnimator_Old(playerIndex);
                var semanticStartIndex = stockView.CurrentCount;
                for (var i = semanticStartIndex; i < player.StockList.Count; i++)
                {
                    var card = player.StockList[i];
                    var cardView = view.CardViewCollection.GetCardView(card);
                    cardView.LocatorBinder.UnBind();

                    // semanticIndex counts from 0 among the new cards; for example CurrentCount 5
                    // and StockList.Count 7 give hand indexes 0 and 1.
                    var semanticIndex = i - semanticStartIndex;
                    await animator.PickFromHand(cardView.LocatorBinder, semanticIndex, cancellationToken);

                    if (cancellationToken.IsCancellationRequested) return;
                    // AddCard runs between the pick and the put because the put target depends on
                    // the index and evenness it returns; a cancel after the pick leaves that card
                    // out of stockView.
                    stockView.AddCard(card, out var globalIndex, out var semanticEvenness);
                    await animator.Put(cardView.LocatorBinder, CardAnimationTaskUtil.GetStockBlendParam(playerIndex, globalIndex, semanticEvenness), cancellationToken: cancellationToken);
                    if (cancellationToken.IsCancellationRequested) return;
                }
            }
        }
        
        /// <summary>
        /// Binders follow field.CardList order and all go to player 0's old-style animator in one
        /// call; the animator's own task is returned, so the caller awaits the cleanup.
        /// </summary>
        public static UniTask CleanupField(this ISituationCardView view, IFieldModel field, CancellationToken cancellationToken = default)
        {
            var locatorBinders = new ILocatorBinder[field.CardList.Count];
            for (var i = 0; i < locatorBinders.Length; i++)
            {
                locatorBinders[i] = view.CardViewCollection.GetCardView(field.CardList[i]).LocatorBinder;
            }
            return view.GetCardAnimator_Old(0).CleanupField(locatorBinders, cancellationToken);
        }
    }
}
