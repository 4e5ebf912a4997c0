// Stand-in for the in-house framework's menus (HeavisideCreations.UI.Menu) and key help
// (HeavisideCreations.UI.KeyHelp). A menu, once entered, takes input until it exits; the newest
// open menu takes each key the host hands in. The menu view prints its focus to the console.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using HeavisideCreations.Input;
using HeavisideCreations.Sts;
using UniRx;
using UnityEngine;

namespace HeavisideCreations.UI.Menu
{
    public sealed class MenuArgs
    {
        public string Name { get; }
        public IReadOnlyList<int> Items { get; }

        public MenuArgs(string name, IReadOnlyList<int> items)
        {
            Name = name;
            Items = items;
        }
    }

    public static class MenuArgsFactory
    {
        public static MenuArgs CreateListMenuArgs(string name, int[] items) => new MenuArgs(name, items);
    }

    /// <summary>
    /// A list menu: Left/Right move the focus, Decide reports the focused index, other keys go to
    /// ProcessOtherKeyInput, and an unhandled Cancel reports a cancel.
    /// </summary>
    public sealed class MenuView
    {
        private static readonly List<MenuView> s_OpenViews = new List<MenuView>();

        private readonly Subject<int> m_Decided = new Subject<int>();
        private readonly Subject<int> m_FocusChanged = new Subject<int>();
        private readonly Subject<int> m_Cancelled = new Subject<int>();
        private MenuArgs m_Args;
        private bool m_IsFocusLooped;

        public Func<IDeviceInput, bool> ProcessOtherKeyInput { get; set; }
        public IObservable<int> Decided => m_Decided;
        public IObservable<int> FocusChanged => m_FocusChanged;
        /// <summary>Reports the focused index when Cancel is not handled otherwise.</summary>
        public IObservable<int> Cancelled => m_Cancelled;
        public int FocusIndex { get; private set; }

        /// <summary>Hands one key to the newest open menu; false when no menu is open.</summary>
        public static bool ProcessInput(IDeviceInput input)
        {
            MenuView view;
            lock (s_OpenViews)
            {
                if (s_OpenViews.Count == 0) return false;
                view = s_OpenViews[s_OpenViews.Count - 1];
            }
            view.Process(input);
            return true;
        }

        internal void Open(int initialFocusIndex, bool isFocusLooped, MenuArgs args)
        {
            m_Args = args;
            m_IsFocusLooped = isFocusLooped;
            FocusIndex = initialFocusIndex;
            lock (s_OpenViews)
            {
                s_OpenViews.Remove(this);
                s_OpenViews.Add(this);
            }
            Console.WriteLine($"[{m_Args.Name}] open, focus {FocusIndex}");
        }

        internal void Close()
        {
            lock (s_OpenViews)
            {
                s_OpenViews.Remove(this);
            }
        }

        private void Process(IDeviceInput input)
        {
            if (input.IsKeyTriggered(UnifiedKey.UI.Left))
            {
                MoveFocus(-1);
            }
            else if (input.IsKeyTriggered(UnifiedKey.UI.Right))
            {
                MoveFocus(1);
            }
            else if (input.IsKeyTriggered(UnifiedKey.UI.Decide))
            {
                m_Decided.OnNext(FocusIndex);
            }
            else if (!(ProcessOtherKeyInput?.Invoke(input) ?? false) && input.IsKeyTriggered(UnifiedKey.UI.Cancel))
            {
                m_Cancelled.OnNext(FocusIndex);
            }
        }

        private void MoveFocus(int step)
        {
            var count = m_Args.Items.Count;
            var next = m_IsFocusLooped ? (FocusIndex + step + count) % count : Math.Clamp(FocusIndex + step, 0, count - 1);
            if (next == FocusIndex) return;

            FocusIndex = next;
            Console.WriteLine($"[{m_Args.Name}] focus {FocusIndex}");
            m_FocusChanged.OnNext(FocusIndex);
        }
    }

    public interface IMenuPresenter
    {
        UniTask Exit(CancellationToken cancellationToken = default);
    }

    /// <summary>A menu presenter that is a component on its menu object; exiting destroys the object.</summary>
    public class MenuPresenterComponent : MonoBehaviour, IMenuPresenter
    {
        protected MenuView View { get; private set; }

        public IObservable<int> Decided => View.Decided;
        public IObservable<int> FocusChanged => View.FocusChanged;
        public IObservable<int> Cancelled => View.Cancelled;
        public int FocusIndex => View.FocusIndex;

        protected virtual void Awake()
        {
            View = new MenuView();
        }

        public UniTask Enter(int initialFocusIndex, bool isFocusLooped, MenuArgs args, CancellationToken cancellationToken = default)
        {
            View.Open(initialFocusIndex, isFocusLooped, args);
            return UniTask.CompletedTask;
        }

        public virtual UniTask Exit(CancellationToken cancellationToken = default)
        {
            View.Close();
            Destroy(gameObject);
            return UniTask.CompletedTask;
        }
    }

    /// <summary>A menu presenter that makes its menu object on Enter and destroys it on Exit.</summary>
    public abstract class MenuPresenterNonObject : IMenuPresenter, IDisposable
    {
        private readonly Transform m_Parent;
        private readonly MenuView m_View = new MenuView();
        private GameObject m_ViewObject;

        public IObservable<int> Decided => m_View.Decided;

        protected MenuPresenterNonObject(Transform parent)
        {
            m_Parent = parent;
        }

        protected abstract GameObject InstantiateViewObject(Transform parent);

        public UniTask Enter(int initialFocusIndex, bool isFocusLooped, MenuArgs args, CancellationToken cancellationToken = default)
        {
            m_ViewObject ??= InstantiateViewObject(m_Parent);
            m_View.Open(initialFocusIndex, isFocusLooped, args);
            return UniTask.CompletedTask;
        }

        public virtual UniTask Exit(CancellationToken cancellationToken = default)
        {
            m_View.Close();
            UnityEngine.Object.Destroy(m_ViewObject);
            m_ViewObject = null;
            return UniTask.CompletedTask;
        }

        /// <summary>Exits the menu if it is still open.</summary>
        public void Dispose()
        {
            if (m_ViewObject != null) Exit();
        }
    }
}

namespace HeavisideCreations.UI.KeyHelp
{
    /// <summary>One key help entry: a message id and the key icons it names.</summary>
    public sealed class KeyHelpViewModel : IViewModel
    {
        public KeyHelpViewModel(string messageId, int[] keyIcons, bool isEnabled)
        {
            Text = $"{messageId} [{string.Join(",", keyIcons)}]{(isEnabled ? "" : " (disabled)")}";
        }

        public string Text { get; }
    }

    public static class KeyHelpViewModelFactory
    {
        public static KeyHelpViewModel Create(string messageId, params int[] keyIcons) => new KeyHelpViewModel(messageId, keyIcons, true);

        public static KeyHelpViewModel CreateDisabled(string messageId, params int[] keyIcons) => new KeyHelpViewModel(messageId, keyIcons, false);
    }
}
