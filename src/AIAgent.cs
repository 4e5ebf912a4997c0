/*
 * Picks a computer player's moves for a card-swapping board game. DetermineInputAsync stores the
 * current situation and turn, starts a one-second timer and suspends on an AsyncSubject that
 * Determine later completes with the chosen action. Determine first tries to take a field card of
 * the favourite type. Failing that, it rolls 90 in 100 for the best-scoring swap or pass, and
 * otherwise makes a random swap. The situation, turn and subject fields are overwritten on each
 * call, so they only ever describe the latest request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fensalix.BoardGame.Animals.Model;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal class AIAgent : IAgent
    {
        /// <summary>最適な入力をする確率（x% の確率）</summary>
        private const int c_OptimalMovePercentage = 90;

        /// <summary>プレイヤーインデックス</summary>
        private int PlayerIndex { get; }
        /// <summary>お気に入りのカードの種類</summary>
        private int FavoriteCardType { get; }

        /// <summary>ゲーム状況モデル</summary>
        private ISituationModel SituationModel { get; set; }
        /// <summary>ターン情報</summary>
        private ITurn Turn { get; set; }

        /// <summary>非同期決定結果通知</summary>
        private AsyncSubject<IExecutablePlayerAction> m_ResultSubject;

        /// <summary>
        /// Holds the pending one-second timer subscription; it is cleared when a decision is made
        /// or the turn is cancelled.
        /// </summary>
        private CompositeDisposable m_Disposable = new CompositeDisposable();

        public AIAgent(int playerIndex, int favoriteCardType)
        {
            PlayerIndex = playerIndex;
            FavoriteCardType = favoriteCardType;
        }
        
        public UniTask<ILeaderSkillMaster> DetermineLeaderSkill(IReadOnlyList<ILeaderSkillMaster> selectableLeaderSkills, CancellationToken cancellationToken = default)
        {
            // Picks uniformly, because the integer overload of Random.Range excludes its upper
            // bound, so indices 0 to Count-1 can come out; the result is already completed, with
            // no delay.
            return UniTask.FromResult(selectableLeaderSkills[UnityEngine.Random.Range(0, selectableLeaderSkills.Count)]);
        }

        public async UniTask<IExecutablePlayerAction> DetermineInputAsync(ISituationModel situation, ITurn turn, CancellationToken cancellationToken = default)
        {
            SituationModel = situation;
            Turn = turn;

            // A fresh subject per request; Determine completes it and then sets the field to null.
            m_ResultSubject = new AsyncSubject<IExecutablePlayerAction>();

            // After one second the timer callback runs Determine, so the decision is made later
            // rather than inside this call.
            Observable.Timer(TimeSpan.FromSeconds(1))
                .Subscribe(_ => Determine())
                .AddTo(m_Disposable);
            
            // A cancelled turn drops the pending timer and ends the wait as cancelled.
            var resultSubject = m_ResultSubject;
            // The callback closes over the local copy because Determine sets the field to null
            // after completing it. Disposing the registration when the await ends keeps a later
            // cancellation from reaching this turn's subject.
            using (cancellationToken.Register(() => { m_Disposable.Clear(); resultSubject.OnError(new OperationCanceledException(cancellationToken)); }))
            {
                return await m_ResultSubject;
            }
        }

        private void Determine()
        {
            // お気に入りのカードの種類がある場合はそのカードを選択
            IExecutablePlayerAction action = GetSpecificChangeInput(FavoriteCardType);

            // A null here means no field card of the favourite type is selectable this turn.
            if (action == null)
            {
                // 一定の確率で最適な手札選択
                action = (UnityEngine.Random.Range(0, 100) < c_OptimalMovePercentage) ? GetOptimalInput() : GetRandomInput();
            }
            
            // Drops the timer subscription, which has already fired, so the collection does not
            // grow from turn to turn.
            m_Disposable.Clear();
            m_ResultSubject.OnNext(action);
            // An AsyncSubject hands its last value to awaiters only on completion, so OnNext alone
            // would leave DetermineInputAsync waiting.
            m_ResultSubject.OnCompleted();
            m_ResultSubject = null;
        }

        /// <summary>ランダムな結果を返す</summary>
        private IExecutablePlayerAction GetRandomInput()
        {
            // Redraws random hand slots until the turn allows one, giving up after 1000 draws; the
            // last drawn index is used either way.
            int handIndex;
            int index = 0;
            do
            {
                handIndex = UnityEngine.Random.Range(0, SituationModel.PlayerList[PlayerIndex].HandList.Count);
                index++;
            }
            while (index < 1000 && !Turn.GetIsHandSlotSelectable(handIndex));

            int fieldIndex;
            do
            {
                fieldIndex = UnityEngine.Random.Range(0, SituationModel.Field.CardList.Count);
                index++;
            }
            while (index < 1000 && !Turn.GetIsFieldSlotSelectable(fieldIndex));

            return PlayerActionFactory.CreateChangeCard(PlayerIndex, handIndex, fieldIndex);
        }

        /// <summary>指定したカード種別に交換できるなら交換する</summary>
        private IExecutablePlayerAction GetSpecificChangeInput(int cardType)
        {
            int fieldIndex = -1;
            // 場札で探す
            for (int i = 0; i < SituationModel.Field.CardList.Count; i++)
            {
                // Takes the first field slot, in list order, that both has the wanted type and is
                // selectable this turn.
                if (SituationModel.Field.CardList[i].Master.Type == cardType && Turn.GetIsFieldSlotSelectable(i))
                {
                    fieldIndex = i;
                    break;
                }
            }
            // 場札にあれば
            if (fieldIndex >= 0)
            {
                int handIndex;
                int index = 0;
                do
                {
                    // The hand card to give up is drawn at random among selectable slots, in the
                    // same way as in GetRandomInput.
                    handIndex = UnityEngine.Random.Range(0, SituationModel.PlayerList[PlayerIndex].HandList.Count);
                    index++;
                }
                while (index < 1000 && !Turn.GetIsHandSlotSelectable(handIndex));

                return PlayerActionFactory.CreateChangeCard(PlayerIndex, handIndex, fieldIndex);
            }
            
            // なければ変更しない
            return null;
        }

        /// <summary>最も効果的なスコアを返す</summary>
        private IExecutablePlayerAction GetOptimalInput()
        {
            int fieldIndex = 0;
            int handIndex = 0;
            // Starting at -1 means the first selectable pair scoring 0 or more replaces the
            // defaults; if none qualifies, both indices stay 0.
            int maxScore = -1;
            
            var playerModel = SituationModel.PlayerList[PlayerIndex];
            
            // 色々な組み合わせで得点を計算してベスト得点の手札を返す
            for (int fieldSlot = 0; fieldSlot < SituationModel.Field.CardList.Count; fieldSlot++)
            {
                // 場所にある選択可能なカード
                if (!Turn.GetIsFieldSlotSelectable(fieldSlot))
                    continue;
                
                for (int handSlot = 0; handSlot < playerModel.HandList.Count; handSlot++)
                {
                    // 選択可能な手札
                    if (!Turn.GetIsHandSlotSelectable(handSlot))
                        continue;
                    
                    // Each candidate is tried on a fresh copy, so no swap reaches the real
                    // situation or any other candidate.
                    PredictableSituationModel predictableSituationModel = new PredictableSituationModel(SituationModel);
                    predictableSituationModel.ChangeCard(fieldSlot, PlayerIndex, handSlot);
                            
                    ISituationScore score = predictableSituationModel.CalculateProgressingScore(PlayerIndex);

                    // Strict greater-than keeps the earliest pair on ties, scanning field slots in
                    // the outer loop and hand slots in the inner loop.
                    if (score.PlayerScoreList[PlayerIndex].Point > maxScore)
                    {
                        maxScore = score.PlayerScoreList[PlayerIndex].Point;
                        fieldIndex = fieldSlot;
                        handIndex = handSlot;
                    }
                }
            }
            
            // 変更しない場合のスコアを求める
            bool isPass = false;
            int passScore = SituationModel.CalculateProgressingScore(PlayerIndex).PlayerScoreList[PlayerIndex].Point;

            // パスできまり
            if (Turn.IsPassEnabled && passScore >= maxScore)
            {
                maxScore = passScore;
                isPass = true;
            }

            if (isPass)
            {
                return PlayerActionFactory.CreatePass(PlayerIndex);
            }
            
            return PlayerActionFactory.CreateChangeCard(PlayerIndex, handIndex, fieldIndex);
        }
    }
}
