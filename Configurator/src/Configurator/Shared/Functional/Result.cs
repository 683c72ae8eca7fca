namespace Configurator.Shared.Functional;

/// <summary>
/// The outcome of an operation: a success, or a failure with its error text.
/// </summary>
public class Result
{
    protected Result(bool isSuccess, string error)
    {
        IsSuccess = isSuccess;
        Error = error;
    }

    public bool IsSuccess { get; }

    public bool IsFailure => !IsSuccess;

    /// <summary>
    /// The error text of a failure; a success has none.
    /// </summary>
    public string Error { get; }

    public static Result Ok() => new Result(true, null);

    public static Result<T> Ok<T>(T value) => new Result<T>(true, value, null);

    public static Result Fail(string error) => new Result(false, error);

    public static Result<T> Fail<T>(string error) => new Result<T>(false, default, error);
}

/// <summary>
/// The outcome of an operation that gives a value on success.
/// </summary>
public class Result<T> : Result
{
    internal Result(bool isSuccess, T value, string error) : base(isSuccess, error)
    {
        Value = value;
    }

    /// <summary>
    /// The value of a success; a failure holds the type's default.
    /// </summary>
    public T Value { get; }
}
