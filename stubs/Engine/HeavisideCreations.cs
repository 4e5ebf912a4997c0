// Stand-in for the in-house framework (HeavisideCreations.*): service locator, state machine,
// scaled timer, camera and locator interfaces, device input and the string-table view model.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using HeavisideCreations.Graphics.Locator;
using UnityEngine;

namespace HeavisideCreations
{
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> s_Services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            lock (s_Services)
            {
                s_Services[typeof(T)] = service;
            }
        }

        public static T Resolve<T>()
        {
            lock (s_Services)
            {
                if (s_Services.TryGetValue(typeof(T), out var service))
                {
                    return (T)service;
                }
            }
            throw new InvalidOperationException($"No {typeof(T).Name} is registered.");
        }
    }
}

namespace HeavisideCreations.StateMachine
{
    /// <summary>Something that runs to its end.</summary>
    public interface IState
    {
        UniTask Run(CancellationToken cancellationToken = default);
    }

    /// <summary>Runs its states one after another, each to its end before the next is asked for.</summary>
    public abstract class StateMachineBase : IState
    {
        protected abstract IEnumerable<IState> GetStateEnumerable();

        public async UniTask Run(CancellationToken cancellationToken = default)
        {
            foreach (var state in GetStateEnumerable())
            {
                await state.Run(cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
            }
        }
    }

    /// <summary>A state made of one asynchronous step; onFinished runs after the step ends.</summary>
    public sealed class AsyncState : IState
    {
        private readonly Func<CancellationToken, UniTask> m_Step;
        private readonly Action m_OnFinished;

        public AsyncState(Func<CancellationToken, UniTask> step, Action onFinished = null)
        {
            m_Step = step;
            m_OnFinished = onFinished;
        }

        public async UniTask Run(CancellationToken cancellationToken = default)
        {
            await m_Step(cancellationToken);
            m_OnFinished?.Invoke();
        }
    }
}

namespace HeavisideCreations.Time
{
    public static class TimerFactory
    {
        /// <summary>
        /// Waits the seconds of game time (scaled by Time.timeScale); returns quietly when
        /// cancelled. The owner is the state that waits.
        /// </summary>
        public static async UniTask WaitWithUnityTime(float seconds, object owner, CancellationToken cancellationToken = default)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(seconds / UnityEngine.Time.timeScale), cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}

namespace HeavisideCreations.Graphics.Camera
{
    public interface ICamera
    {
        /// <summary>Moves to the named camera state, shifted by offset, over the seconds.</summary>
        UniTask ChangeState(string stateName, float seconds, Vector3 offset);
    }
}

namespace HeavisideCreations.Graphics.Locator
{
    /// <summary>A place in the scene that something can be bound to.</summary>
    public interface ILocator
    {
    }

    /// <summary>Makes its object follow a locator.</summary>
    public interface ILocatorBinder
    {
        void Bind(ILocator locator);

        void UnBind();
    }
}

namespace HeavisideCreations.Input
{
    public static class UnifiedKey
    {
        public enum UI
        {
            Left,
            Right,
            Decide,
            Cancel,
        }
    }

    public interface IDeviceInput
    {
        bool IsKeyTriggered(UnifiedKey.UI key);
    }

    /// <summary>The device input of one frame in which a single key was pressed.</summary>
    public sealed class KeyInput : IDeviceInput
    {
        private readonly UnifiedKey.UI m_Key;

        public KeyInput(UnifiedKey.UI key)
        {
            m_Key = key;
        }

        public bool IsKeyTriggered(UnifiedKey.UI key) => key == m_Key;
    }
}

namespace HeavisideCreations.Sts
{
    /// <summary>A text from the string table, ready to show.</summary>
    public interface IViewModel
    {
        string Text { get; }
    }

    public sealed class TextViewModel : IViewModel
    {
        public TextViewModel(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
