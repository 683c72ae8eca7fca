using System;
using System.Threading.Tasks;

namespace Configurator.Shared.Functional;

/// <summary>
/// Asynchronous equivalent of <see cref="ResultExtensions"/>
/// </summary>
public static class TaskResultsExtensions
{
    /// <summary>
    /// Performs the function on <see cref="Task{Result}"/> if that task did not fail.
    /// </summary>
    public static async Task<Result> OnSuccess(this Task<Result> taskResult, Func<Task<Result>> func)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            return result;
        }

        return await func();
    }

    /// <summary>
    /// The action's task is awaited only on success; the same result object is returned either way.
    /// </summary>
    public static async Task<Result<T>> OnSuccess<T>(this Result<T> result, Func<T, Task> action)
    {
        if (result.IsSuccess) {
            await action(result.Value);
        }

        return result;
    }

    /// <summary>
    /// Asynchronously performs the function on successful <see cref="Task{Result}"/>, irrelevant of the result type.
    /// </summary>
    /// <param name="func">Function to perform.</param>
    /// <example>
    /// <code>
    /// Task.FromResult(Result.Ok(5))          // Result<int>
    ///     .OnSuccess(res => DoSomething(res));
    /// </code>
    /// </example>
    public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Task<Result<K>>> func)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            return Result.Fail<K>(result.Error);
        }

        return await func(result.Value);
    }

    /// <summary>
    /// Asynchronously performs the function on successful <see cref="Task{Result}"/>, irrelevant of the result type.
    /// </summary>
    /// <param name="func">Function to perform.</param>
    /// <example>
    /// <code>
    /// Task.FromResult(Result.Ok(5))          // Result<int>
    ///     .OnSuccess(result => DoSomething(result));
    /// </code>
    /// </example>
    public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> taskResult, Func<T, Result<K>> func)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            return Result.Fail<K>(result.Error);
        }

        return func(result.Value);
    }

    /// <summary>
    /// Asynchronously performs the function on successful <see cref="Task{Result}"/>, irrelevant of the result type.
    /// </summary>
    /// <param name="func">Function to perform.</param>
    /// <example>
    /// <code>
    /// Task.FromResult(Result.Ok())         
    ///     .OnSuccess((result) => Task.FromResult(Result.Ok(5)));     // returns Result{int}.Ok(5)
    /// </code>
    /// </example>
    public static async Task<Result<T>> OnSuccess<T>(this Task<Result> taskResult, Func<Task<Result<T>>> func)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            return Result.Fail<T>(result.Error);
        }

        return await func();
    }

    /// <summary>
    /// Performs the function to successful <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result> OnSuccess<T>(this Result<T> result, Func<T, Task<Result>> func)
    {
        if (result.IsFailure) {
            // The failure is returned as a non-generic Result, since Result<T> is passed back
            // through the Result return type.
            return Result.Fail<T>(result.Error);
        }

        return await func(result.Value);
    }

    /// <summary>
    /// Asynchronously performs the function on successful <see cref="Task{Result}"/>, irrelevant of the result type.
    /// </summary>
    public static async Task<Result> OnSuccess(this Task<Result> taskResult, Func<Task<Result>> func, Action action)
    {
        var result = await taskResult;
        if (result.IsFailure) {
            return Result.Fail(result.Error);
        }

        var nextResult = await func();
        if (nextResult.IsFailure) {
            // A failure in func skips the action, so the action runs only when both steps succeed.
            return Result.Fail(nextResult.Error);
        }

        action();
        return nextResult;
    }

    /// <summary>
    /// Performs the action on successful <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result> OnSuccess(this Task<Result> taskResult, Action action)
    {
        var result = await taskResult;

        // Delegates to the synchronous OnSuccess once the task completes.
        return result.OnSuccess(action);
    }

    /// <summary>
    /// Performs the action on <see cref="Task{Result{T}}"/> if that task did not fail.
    /// </summary>
    public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> taskResult, Action<T> action)
    {
        var result = await taskResult;
        if (result.IsSuccess) {
            action(result.Value);
        }

        return result;
    }

    /// <summary>
    /// Performs the function on <see cref="Task{Result{T}}"/> if that task did not fail.
    /// </summary>
    public static async Task<Result> OnSuccess<T>(this Task<Result<T>> taskResult, Func<T, Task<Result>> func)
    {
        var result = await taskResult;
        if (result.IsSuccess) {
            // On success the value is dropped and the outcome of func is returned instead.
            return await func(result.Value);
        }

        return result;
    }

    /// <summary>
    /// Performs the function on <see cref="Result{T}"/> if that result did not fail.
    /// </summary>
    public static async Task<Result<K>> OnSuccess<T, K>(this Result<T> result, Func<T, Task<Result<K>>> func)
    {
        if (result.IsFailure) {
            return Result.Fail<K>(result.Error);
        }

        return await func(result.Value);
    }

    /// <summary>
    /// Performs the function to successful <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result<T>> OnSuccess<T>(this Result result, Func<Task<Result<T>>> func)
    {
        if (result.IsFailure) {
            // Task.FromResult is awaited so that this branch returns the same type as the func
            // branch.
            return await Task.FromResult(Result.Fail<T>(result.Error));
        }

        return await func();
    }

    /// <summary>
    /// Performs the function to successful <see cref="Task{Result}"/>.
    /// </summary>
    public static async Task<Result> OnSuccess(this Result result, Func<Task<Result>> func)
    {
        if (result.IsFailure) {
            return await Task.FromResult(Result.Fail(result.Error));
        }

        return await func();
    }
}
