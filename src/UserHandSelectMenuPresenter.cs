/*
 * Turns hand-card choices and the cancel key into HandSelectResult values pushed on Result. Awake
 * connects the view's decision events and key hook; each decided index becomes a hand result,
 * while Cancel becomes Pass only when IsPassEnabled is set.
 */
using System;
using HeavisideCreations.UI.Menu;
using UniRx;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Controller
{
    /// <summary>
    /// Hand-card picker. Emits HandDecide plus the decided index, or Pass.
    /// </summary>
    internal class UserHandSelectMenuPresenter : MenuPresenterComponent
    {
        public IObservable<HandSelectResult> Result => m_Result;

        public bool IsPassEnabled { get; set; }

        protected override void Awake()
        {
            base.Awake();

            View.ProcessOtherKeyInput = ProcessOtherKeyInput;
            View.Decided.Subscribe(index =>
            {
                // Hand positions are HandDecide plus the index. Example: index 2 becomes
                // HandDecide+2.
                m_Result.OnNext((HandSelectResult)((int)HandSelectResult.HandDecide + index));
            }).AddTo(this);
        }

        /// <summary>
        /// Returns true only when Cancel was consumed as a pass; any other input returns false and
        /// is left to the view.
        /// </summary>
        private bool ProcessOtherKeyInput(HeavisideCreations.Input.IDeviceInput input)
        {
            if (IsPassEnabled && input.IsKeyTriggered(HeavisideCreations.Input.UnifiedKey.UI.Cancel))
            {
                m_Result.OnNext(HandSelectResult.Pass);
                return true;
            }

            return false;
        }

        private Subject<HandSelectResult> m_Result = new Subject<HandSelectResult>();
    }
}
