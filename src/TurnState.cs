/*
 * Runs one player's turn as three async states in a fixed order: create the turn, ask the agent
 * for an action, then execute and display it. Each state relies on a field set by the one before
 * it. StartTurn fills m_Turn, which InputAsync hands to the agent, and InputAsync fills m_Action,
 * which FinishTurn executes. The score refresh comes last, so the score view and the talk context
 * show the model after the action.
 */
using Fensalix.BoardGame.Animals.Model;
using Cysharp.Threading.Tasks;
using HeavisideCreations.StateMachine;
using HeavisideCreations.Time;
using System.Collections.Generic;
using System.Threading;

namespace Fensalix.BoardGame.Animals.Controller
{
    internal sealed class TurnState : StateMachineBase
    {
        /// <summary>
        /// Seconds to wait after a pass before refreshing the score, matching the delay a card
        /// change spends animating.
        /// </summary>
        private const float c_PlayerPassedWaitSeconds = 2.0f;

        private ITurn m_Turn;
        private IExecutablePlayerAction m_Action;

        /// <summary>
        /// プレイヤー数2のみ。
        /// </summary>
        private TurnArgs Args { get; }

        /// <summary>
        /// <see cref="TurnState"/> を初期化します。
        /// </summary>
        public TurnState(TurnArgs args)
        {
            Args = args;
        }

        protected override IEnumerable<IState> GetStateEnumerable()
        {
            // ターン開始。
            yield return new AsyncState(StartTurn, null);

            // プレイヤー入力取得。
            yield return new AsyncState(InputAsync, null);

            // ターン終了。
            yield return new AsyncState(FinishTurn, null);
        }

        /// <summary>
        /// ターン作成。
        /// </summary>
        private UniTask StartTurn(CancellationToken cancellationToken)
        {
            // ターンを作成。
            m_Turn = TurnFactory.CreateTurn(Args.Model, Args.TurnIndex, Args.PlayerIndex, Args.IsTutorial);
            // トークに反映。
            Args.TopicContext.TurnIndex = Args.TurnIndex;
            return UniTask.CompletedTask;
        }

        private async UniTask InputAsync(CancellationToken token)
        {
            // プレイヤー行動取得。
            m_Action = await Args.PlayerAgent.DetermineInputAsync(Args.Model, m_Turn, token);
        }

        private async UniTask FinishTurn(CancellationToken cancellationToken)
        {
            // 取得した行動を実行。
            m_Action.Execute(Args.Model);
            // トークに反映。
            Args.TopicContext.SetPlayerActionExecuted(m_Action);

            // カード交換
            if (m_Action is IPlayerActionChangeCard l_actionChangeCard)
            {
                // Waits for the card-change animation of the acting player; if cancelled, the
                // method returns before the score refresh.
                await Args.SituationCardView.ChangeCard(Args.Model.PlayerList[l_actionChangeCard.PlayerIndex], l_actionChangeCard, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
            }
            // パスでも全員で交換でもない時
            else if (!(m_Action is IPlayerActionChangeAll))
            {
                // Only a pass waits here. A change-all action, or any action that is neither a
                // card change nor a pass, goes straight to the refresh without delay.
                if (m_Action is IPlayerActionPass)
                {
                    // 少し待ってから、（カード交換時のスコア変更をウェイトと考えて）スコア更新。
                    await TimerFactory.WaitWithUnityTime(c_PlayerPassedWaitSeconds, this, cancellationToken);
                    if (cancellationToken.IsCancellationRequested) return;
                }
            }

            // スコア更新。
            RefreshScore();
        }

        /// <summary>
        /// The talk context gets player 0's points minus player 1's, so 12 and 9 give 3. This
        /// indexing only works with exactly two players.
        /// </summary>
        private void RefreshScore()
        {
            // スコア更新。
            var l_progressingScore = Args.Model.CalculateProgressingScore(0);
            var l_result = Args.Model.CalculateResult();
            Args.SituationScoreView.SetScore(l_progressingScore, l_result);

            // トークに反映。
            Args.TopicContext.SetDisplayedScoreRefreshed(l_result.PlayerScoreList[0].Point - l_result.PlayerScoreList[1].Point);
        }
    }
}
