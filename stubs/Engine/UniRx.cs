// Stand-in for UniRx: the subjects, disposables and timer that the project calls, handing the Rx
// work on to System.Reactive. Subscribe(Action) comes from System.Reactive (namespace System).
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    /// <summary>Passes what it observes on to its System.Reactive subject.</summary>
    public abstract class SubjectBase<T> : IObservable<T>, IObserver<T>
    {
        private readonly ISubject<T> m_Subject;

        protected SubjectBase(ISubject<T> subject)
        {
            m_Subject = subject;
        }

        public void OnNext(T value) => m_Subject.OnNext(value);

        public void OnError(Exception error) => m_Subject.OnError(error);

        public void OnCompleted() => m_Subject.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => m_Subject.Subscribe(observer);
    }

    public sealed class Subject<T> : SubjectBase<T>
    {
        public Subject() : base(new System.Reactive.Subjects.Subject<T>())
        {
        }
    }

    /// <summary>Delivers the last value on completion; an awaiting caller resumes at once, on the completing thread.</summary>
    public sealed class AsyncSubject<T> : SubjectBase<T>
    {
        private readonly System.Reactive.Subjects.AsyncSubject<T> m_Subject;

        public AsyncSubject() : this(new System.Reactive.Subjects.AsyncSubject<T>())
        {
        }

        private AsyncSubject(System.Reactive.Subjects.AsyncSubject<T> subject) : base(subject)
        {
            m_Subject = subject;
        }

        public System.Reactive.Subjects.AsyncSubject<T> GetAwaiter() => m_Subject.GetAwaiter();
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable m_Disposables = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable disposable) => m_Disposables.Add(disposable);

        /// <summary>Disposes every item and empties the collection, which stays usable.</summary>
        public void Clear() => m_Disposables.Clear();

        public void Dispose() => m_Disposables.Dispose();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable composite) where T : IDisposable
        {
            composite.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes the item when the component is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            component.AddDisposeOnDestroy(disposable);
            return disposable;
        }
    }

    public static class Observable
    {
        /// <summary>Fires once after dueTime of game time, scaled by Time.timeScale.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return System.Reactive.Linq.Observable.Timer(TimeSpan.FromTicks((long)(dueTime.Ticks / Time.timeScale)));
        }
    }
}
