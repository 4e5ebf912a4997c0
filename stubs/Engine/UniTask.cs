// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask and UniTask<T> wrap Task, with async
// method builders so they serve as async return types. Work runs on the thread pool.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task m_Task;

        public UniTask(Task task)
        {
            m_Task = task;
        }

        public static UniTask CompletedTask => new UniTask(Task.CompletedTask);

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        /// <summary>Starts the factory's task on the thread pool.</summary>
        public static UniTask Defer(Func<UniTask> factory) => new UniTask(Task.Run(() => factory().AsTask()));

        public static UniTask WhenAll(params UniTask[] tasks) => new UniTask(Task.WhenAll(tasks.Select(task => task.AsTask())));

        public Task AsTask() => m_Task ?? Task.CompletedTask;

        /// <summary>
        /// Because a Task backs the stub, it can be awaited any number of times, unlike UniTask,
        /// which may be awaited only once.
        /// </summary>
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> m_Task;

        public UniTask(Task<T> task)
        {
            m_Task = task;
        }

        public Task<T> AsTask() => m_Task ?? Task.FromResult(default(T));

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    public static class UniTaskExtensions
    {
        /// <summary>Lets the task run on unawaited; a failure is written to the error output.</summary>
        public static void Forget(this UniTask task)
        {
            // UniTask passes an unobserved failure to UniTaskScheduler's unobserved-exception
            // handler. This stub instead writes the task's whole AggregateException to the error
            // output, not just the thrown exception. A cancelled task is not faulted, so nothing
            // is written for it.
            task.AsTask().ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public struct UniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder m_Builder;

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(m_Builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);

        public void SetResult() => m_Builder.SetResult();

        public void SetException(Exception exception) => m_Builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct UniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> m_Builder;

        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { m_Builder = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(m_Builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);

        public void SetResult(T result) => m_Builder.SetResult(result);

        public void SetException(Exception exception) => m_Builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
