using System;
using System.Threading.Tasks;

namespace Configurator.Shared.Functional;

/// <summary>
/// Contains extension methods, each of which takes the first parameter of type <see cref="Task{T}"/>, where T is <see cref="Result"/> or <see cref="Result{T}"/> describing a conditional execution.<br/>
/// Most extension methods contain pattern-specific versions of the <i>switch</i> statement.<br/>
/// Allows to properly chain asynchronous operations instead of constructions like <code> (await Method1()).OnSuccess(() => Method2()) </code>
/// </summary>
public static class TaskResultExtensions {

    /// <summary>
    /// Converts provided value to <see cref="Task{Result{T}}"/>.
    /// </summary>
    public static async Task<Result<T>> ToTaskResult<T>(this T value)
    {
        return await Task.FromResult(Result.Ok(value));
    }

    /// <summary>
    /// Converts provided <see cref="Maybe{T}"/> value to <see cref="Task{Result{T}}"/>, applying the error text if the value is empty. 
    /// </summary>
    /// <param name="maybe">Conditional container with the value.</param>
    /// <param name="errorMessage">Error text if the value is empty.</param>
    public static async Task<Result<T>> ToTaskResult<T>(this Maybe<T> maybe, string errorMessage) where T : class
    {
        if (maybe.HasNoValue) {
            // An empty Maybe becomes a failed result carrying errorMessage; the value is never
            // read in that case.
            return await Task.FromResult(Result.Fail<T>(errorMessage));
        }
        return await Task.FromResult(Result.Ok(maybe.Value));
    }

    /// <summary>
    /// Converts the <see cref="Maybe{T}"/> of provided task to <see cref="Result{T}"/>, applying the error text if the value is empty.
    /// </summary>
    public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybeTask, string errorMessage) where T : class
    {
        return (await maybeTask).ToResult(errorMessage);
    }

    /// <summary>
    /// Asynchronously projects the value of successful <see cref="Task{Result{T}}"/> into a <see cref="Maybe{K}"/>; a failure gives an empty one.
    /// </summary>
    public static async Task<Maybe<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Maybe<K>> func) where K : class
    {
        return (await taskResult).OnSuccess(func);
    }

    /// <summary>
    /// Converts provided <see cref="Task{T}"/> to <see cref="Task{Result{T}}"/>.
    /// <br/>Be thoughtful with this.
    /// <br/> Calling it yourself means that this task can throw an exception resulting in a system-wide crash.
    /// </summary>
    public static async Task<Result<T>> ToTaskResult<T>(this Task<T> value)
    {
        // Any exception from the awaited task propagates to the caller; it is not turned into a
        // failed result.
        return Result.Ok(await value);
    }

    /// <summary>
    /// Asynchronously projects the values of provided <see cref="Task{TSource}"/> into the new <see cref="Task{TResult}"/>.<br/>
    /// Allows to chain async functions.
    /// </summary>
    /// <param name="this">Provided task.</param>
    /// <param name="fn">Function to be applied to the <see cref="Task{TSource}"/>.</param>
    public static async Task<TResult> MapAsync<TSource, TResult>(this Task<TSource> @this, Func<TSource, Task<TResult>> fn)
    {
        var result = await @this;
        // The source task is awaited before fn runs, so fn never starts while the source is still
        // pending.
        return await fn(result);
    }

    /// <summary>
    /// Asynchronously projects the values of provided task into the new <see cref="Task{TResult}"/>.<br/>
    /// Allows to chain async functions.
    /// </summary>
    /// <param name="this">Provided task.</param>
    /// <param name="fn">Function to be applied to the task.</param>
    public static async Task<TResult> MapAsync<TSource, TResult>(this TSource @this, Func<TSource, Task<TResult>> fn)
    {
        return await fn(@this);
    }

    /// <summary>
    /// Asynchronously projects the values of provided <see cref="Task{TSource}"/> into the new <see cref="Task{TResult}"/>.<br/>
    /// Allows to chain async functions.
    /// </summary>
    /// <param name="this">Provided task.</param>
    /// <param name="fn">Function to be applied to the <see cref="Task{TSource}"/>.</param>
    public static async Task<TResult> MapAsync<TSource, TResult>(this Task<TSource> @this, Func<TSource, TResult> fn)
    {
        var result = await @this;
        return fn(result);
    }

    /// <summary>
    /// Performs the provided function on <see cref="Task{Result}"/> no matter was the process successful or not, keeping the first failure.
    /// </summary>
    /// <example><code>await processTask.OnBoth(() => anotherTask); </code></example>
    public static async Task<Result> OnBoth(this Task<Result> resultTask, Func<Task<Result>> func)
    {
        var result = await resultTask;
        // func runs even when the first result failed; only the returned result depends on that
        // failure.
        var nextResult = await func();
        // The first failure wins: if both fail, the error of the original result is kept and
        // nextResult's error is lost.
        return result.IsFailure ? result : nextResult;
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{Result}"/>.
    /// </summary>
    /// <example>
    /// <code>
    /// Task.FromResult(Result.Ok()).OnBoth(() => Console.WriteLine("Done!"));
    /// </code>
    /// </example>
    public static async Task<Result> OnBoth(this Task<Result> resultTask, Action action)
    {
        var result = await resultTask;
        // The action runs after the await regardless of success, but it is skipped if the awaited
        // task throws.
        action();
        return result;
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{Result{T}}"/> when no matter was the process successful or not.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(() => Console.WriteLine("Done!"));
    /// </code>
    /// </example>
    public static async Task<Result<T>> OnBoth<T>(this Task<Result<T>> resultTask, Action action)
    {
        var result = await resultTask;
        action();
        return result;
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{T}"/> when no matter was the process successful or not.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(() => Console.WriteLine("Done!"));
    /// </code>
    /// </example>
    public static async Task<T> OnBoth<T>(this Task<T> resultTask, Action action)
    {
        var obj = await resultTask;
        action();
        return obj;
    }

    /// <summary>
    /// Performs the provided function on <see cref="Task{Result}"/> only if the process succeeded.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(() => Task.FromResult(Result.Ok()));
    /// </code>
    /// </example>
    public static async Task<Result> OnBoth<T>(this Task<Result<T>> resultTask, Func<Task<Result>> func)
    {
        var result = await resultTask;
        // Unlike the other OnBoth overloads, func is skipped when the source failed, and the
        // failure is returned as a Result without its value.
        return result.IsFailure ? result : (await func());
    }

    /// <summary>
    /// Performs the provided function on <see cref="Task{Result}"/>.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(result => Task.FromResult(result != null));
    /// </code>
    /// </example>
    public static async Task<T> OnBoth<T>(this Task<Result> resultTask, Func<Result, Task<T>> func)
    {
        var result = await resultTask;
        return (await func(result));
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{T}"/>.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(result => Console.WriteLine(result.IsSuccess));
    /// </code>
    /// </example>
    public static async Task<Result> OnBoth(this Task<Result> resultTask, Action<Result> action)
    {
        var result = await resultTask;
        action(result);
        return result;
    }

    /// <summary>
    /// Performs the provided function and action on <see cref="Task{Result}"/> no matter was the process successful or not, keeping the first failure.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(() => Task.FromResult(Result.Ok()), () => Console.WriteLine("Done!));
    /// </code>
    /// </example>
    public static async Task<Result> OnBoth(this Task<Result> resultTask, Func<Task<Result>> func, Action action)
    {
        var result = await resultTask;
        var nextResult = await func();
        // The action runs after func completes and before the failure check, so it runs on both
        // paths.
        action();
        // If both results failed, the original error is returned.
        return result.IsFailure ? result : nextResult;
    }

    /// <summary>
    /// Performs the provided function on <see cref="Task{Result{T}}"/> no matter was the process successful or not.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok()).OnBoth(result => Task.FromResult(result.IsSuccess));
    /// </code>
    /// </example>
    public static async Task<K> OnBoth<T, K>(this Task<Result<T>> resultTask, Func<Result<T>, Task<K>> func)
    {
        var result = await resultTask;
        return await func(result);
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{Result}"/>.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok(0).OnBoth(result => Console.WriteLine(result)));
    /// </code>
    /// </example>
    public static async Task<Result<T>> OnBoth<T>(this Task<Result<T>> resultTask, Action<Result> action)
    {
        var result = await resultTask;
        action(result);
        return result;
    }

    /// <summary>
    /// Performs the provided action on <see cref="Task{T}"/>.
    /// </summary>
    /// <example>
    /// <code>
    ///  Task.FromResult(Result.Ok(0).OnBoth(result => Console.WriteLine(result)));
    /// </code>
    /// </example>
    public static async Task<T> OnBoth<T>(this Task<T> resultTask, Action<T> action)
    {
        var obj = await resultTask;
        action(obj);
        return obj;
    }

    /// <summary>
    /// Asynchronously chains part of the provided <see cref="Result{T}"/> that was met by the predicate.
    /// </summary>
    public static async Task<Result<K>> Conditional<T, K>(this Result<T> result, Func<T, bool> predicate, Func<T, Task<Result<K>>> onSuccess, Func<T, Task<Result<K>>> onFailure)
    {
        if (result.IsFailure)
        {
            // The predicate and both branches are skipped on failure; only the error text is
            // carried over to the new type.
            return Result.Fail<K>(result.Error);
        }

        if (predicate(result.Value))
        {
            return await onSuccess(result.Value);
        }

        return await onFailure(result.Value);
    }

    /// <summary>
    /// Asynchronously chains part of the provided <see cref="Task{Result}"/> that was met by the predicate.
    /// </summary>
    public static async Task<Result> Conditional<T>(this Result<T> result, Func<T, bool> predicate, Func<T, Task<Result>> onSuccess, Func<T, Task<Result>> onFailure)
    {
        if (result.IsFailure) {
            return Result.Fail(result.Error);
        }

        if (predicate(result.Value)) {
            return await onSuccess(result.Value);
        }

        return await onFailure(result.Value);
    }

    /// <summary>
    /// Asynchronously chains part of the provided <see cref="Task{Result{T}}"/> that was met by the predicate.
    /// </summary>
    public static async Task<Result<T>> Conditional<T>(this Result<T> result, Func<T, bool> predicate, Func<Task<Result>> func)
    {
        if (result.IsFailure) {
            return Result.Fail<T>(result.Error);
        }

        if (predicate(result.Value)) {
            // func runs only when the predicate holds; its success keeps the original value, while
            // its failure replaces it.
            var resultOfExecution = await func();
            if (resultOfExecution.IsFailure) {
                return Result.Fail<T>(resultOfExecution.Error);
            }

            return result;
        }

        // When the predicate is false, the value passes through unchanged as a new successful
        // result.
        return Result.Ok(result.Value);
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{Result}"/> using the predicate.
    /// </summary>
    /// <example>
    /// <code> var result = await task.Conditional(val => val.Length > 0, () => "Success", () => "Fail");<br/>
    /// Console.WriteLine(result);
    /// </code>
    /// </example>
    public static async Task<T> Conditional<T>(this Task<T> taskResult, Func<T, bool> predicate, Func<T> onSuccess, Func<T> onFailure)
    {
        var result = await taskResult;
        // The predicate sees the awaited value, but onSuccess and onFailure receive no argument.
        if (predicate(result)) {
            return onSuccess();
        }
        return onFailure();
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{T}"/> using the predicate.
    /// </summary>
    /// <example>
    /// <code> var result = await task.Conditional(val => val.Length > 0, () => {Console.WriteLine("Success!"); }, () => {Console.WriteLine("Fail!"); });<br/>
    /// Console.WriteLine(result);
    /// </code>
    /// </example>
    public static async Task<T> Conditional<T>(this Task<T> taskResult, Func<T, bool> predicate, Action onSuccess, Action onFailure)
    {
        var result = await taskResult;
        if (predicate(result)) {
            onSuccess();
        } else {
            onFailure();
        }
        // The original value is returned unchanged whichever action ran.
        return result;
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{T}"/> using the predicate.
    /// </summary>
    /// <example>
    /// <code> var result = await task.Conditional(val => val.Length > 0, () => Task.FromResult(newTask.Result), () => Task.FromResult(newTask.Result));<br/>
    /// Console.WriteLine(result);
    /// </code>
    /// </example>
    public static async Task<K> Conditional<T, K>(this Task<T> taskResult, Func<T, bool> predicate, Func<Task<K>> onSuccess, Func<Task<K>> onFailure)
    {
        var result = await taskResult;
        if (predicate(result)) {
            return await onSuccess();
        }
        return await onFailure();
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{T}"/> using the predicate.
    /// </summary>
    /// <example>
    /// <code> var result = await task.Conditional(val => val.Length > 0, (obj: val) => Task.FromResult(newTask.Result), (obj: val) => Task.FromResult(newTask.Result));<br/>
    /// Console.WriteLine(result);
    /// </code>
    /// </example>
    public static async Task<K> Conditional<T, K>(this Task<T> taskResult, Func<T, bool> predicate, Func<T, Task<K>> onSuccess, Func<T, Task<K>> onFailure)
    {
        var result = await taskResult;
        if (predicate(result)) {
            return await onSuccess(result);
        }
        return await onFailure(result);
    }

    /// <summary>
    /// Asynchronously evaluates the function on the result of <see cref="Task{Result{T}}"/> using the condition.
    /// </summary>
    public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> taskResult, Func<T, bool> predicate, string errorMessage)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            // A prior failure is passed on before the predicate runs, so the predicate never sees
            // a value from a failed result.
            return Result.Fail<T>(result.Error);
        }

        if (!predicate(result.Value)) {
            // The predicate's false result is reported with errorMessage, not with any existing
            // error.
            return Result.Fail<T>(errorMessage);
        }

        return Result.Ok(result.Value);
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{Result{T}}"/>, using the function, and then disposes of the process.
    /// </summary>
    public static async Task<K> UsingAsync<T, K>(this T target, Func<Task<Result<T>>, Task<K>> func) where T : IDisposable
    {
        // target is disposed when the returned task completes, so func must finish using it before
        // its task ends.
        using (target) {
            return await func(target.ToTaskResult());
        }
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{Result}"/>, given that resource can fail during the process.
    /// </summary>
    public static async Task<Maybe<K>> Try<T, K>(this Task<Result<T>> taskResult, Func<T, Task<K>> func) where K : class
    {
        try {
            var result = await taskResult;
            if (result.IsFailure) {
                // A failed result and a thrown exception both give an empty Maybe, so the error
                // text is discarded.
                return default(K);
            }

            return await func(result.Value);
        } catch {
            // This catch also swallows exceptions thrown by func, not just by the source task.
            return default(K);
        }
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{Result}"/>, given that resource can fail during the process.
    /// </summary>
    public static async Task<Maybe<K>> Try<T, K>(this Task<Result<T>> taskResult, Func<T, K> func) where K : class
    {
        try {
            var result = await taskResult;
            if (result.IsFailure) {
                return default(K);
            }

            return func(result.Value);
        } catch {
            return default(K);
        }
    }

    /// <summary>
    /// Asynchronously handles <see cref="Task{Result}"/>, given that resource can fail during the process.
    /// </summary>
    public static async Task<Result> Try<T>(this Task<Result<T>> taskResult, Action<T> action)
    {
        try {
            var result = await taskResult;
            if (result.IsFailure) {
                return Result.Fail(result.Error);
            }

            action(result.Value);
            return Result.Ok();

        }
        catch (Exception e) {
            // Only the exception message is kept; the stack trace and exception type are dropped.
            return Result.Fail(e.Message);
        }
    }

    /// <summary>
    /// Performs the function on <see cref="Task{Result}"/> if that task failed.
    /// </summary>
    public static async Task<Result> OnFailure(this Task<Result> taskResult, Func<Task<Result>> func)
    {
        var result = await taskResult;
        // func is awaited only on failure; a successful result is returned as is.
        return result.IsSuccess ? result : await func();
    }

    /// <summary>
    /// Performs the function on <see cref="Task{Result}"/> if that task failed.
    /// </summary>
    public static async Task<Result> OnFailure(this Task<Result> taskResult, Func<Result> func)
    {
        var result = await taskResult;
        return result.IsSuccess ? result : func();
    }

    /// <summary>
    /// Performs the action on the failed <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result> OnFailure(this Task<Result> taskResult, Action<Result> action)
    {
        var result = await taskResult;
        if (result.IsSuccess) {
            return result;
        }

        // The action receives the failed result itself and the same failure is returned.
        action(result);
        return result;
    }

    /// <summary>
    /// Performs the action on the failed <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result> OnFailure(this Task<Result> taskResult, Action action)
    {
        var result = await taskResult;
        if (result.IsSuccess) {
            return result;
        }

        action();
        return result;
    }

    /// <summary>
    /// Performs the function on failed <see cref="Task{Result{T}}"/>.
    /// </summary>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Func<Task<Result>> func)
    {
        var result = await taskResult;
        if (result.IsSuccess) {
            return result;
        }

        var secondResult = await func();

        // The original error is kept when the recovery succeeds; when the recovery also fails, its
        // error replaces the original one.
        return secondResult.IsSuccess ? Result.Fail<T>(result.Error) : Result.Fail<T>(secondResult.Error);
    }

    /// <summary>
    /// Performs the action on the failed <see cref="Task{Result{T}}"/>.
    /// </summary>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Action action)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            action();
        }

        return result;
    }

    /// <summary>
    /// Performs the action with the error of the failed <see cref="Task{Result{T}}"/>.
    /// </summary>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> taskResult, Action<string> action)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            action(result.Error);
        }

        return result;
    }

}
