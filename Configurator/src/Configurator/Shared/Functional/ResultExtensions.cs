using System;

namespace Configurator.Shared.Functional;

/// <summary>
/// Chains operations on <see cref="Result"/>, <see cref="Result{T}"/> and <see cref="Maybe{T}"/>.
/// </summary>
public static class ResultExtensions
{
    /// <summary>
    /// Performs the action on a successful <see cref="Result"/>; the same result is returned either way.
    /// </summary>
    public static Result OnSuccess(this Result result, Action action)
    {
        if (result.IsSuccess) {
            action();
        }

        return result;
    }

    /// <summary>
    /// Projects the value of a successful <see cref="Result{T}"/>; a failure keeps its error.
    /// </summary>
    public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, K> func)
    {
        if (result.IsFailure) {
            return Result.Fail<K>(result.Error);
        }

        return Result.Ok(func(result.Value));
    }

    /// <summary>
    /// Projects the value of a successful <see cref="Result{T}"/> into a <see cref="Maybe{K}"/>; a failure gives an empty one.
    /// </summary>
    public static Maybe<K> OnSuccess<T, K>(this Result<T> result, Func<T, Maybe<K>> func) where K : class
    {
        if (result.IsFailure) {
            return default;
        }

        return func(result.Value);
    }

    /// <summary>
    /// Fails with errorMessage when the value of a successful <see cref="Result{T}"/> does not meet the predicate.
    /// </summary>
    public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string errorMessage)
    {
        if (result.IsFailure) {
            return result;
        }

        return predicate(result.Value) ? result : Result.Fail<T>(errorMessage);
    }

    /// <summary>
    /// Converts <see cref="Maybe{T}"/> to <see cref="Result{T}"/>, failing with errorMessage when it is empty.
    /// </summary>
    public static Result<T> ToResult<T>(this Maybe<T> maybe, string errorMessage) where T : class
    {
        return maybe.HasNoValue ? Result.Fail<T>(errorMessage) : Result.Ok(maybe.Value);
    }

    /// <summary>
    /// Wraps the value in a successful <see cref="Result{T}"/>.
    /// </summary>
    public static Result<T> ToResult<T>(this T value)
    {
        return Result.Ok(value);
    }
}
