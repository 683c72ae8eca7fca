namespace Configurator.Shared.Functional;

/// <summary>
/// A value that may be missing; null and the default instance both hold nothing.
/// </summary>
public struct Maybe<T> where T : class
{
    private Maybe(T value)
    {
        Value = value;
    }

    public T Value { get; }

    public bool HasValue => Value != null;

    public bool HasNoValue => !HasValue;

    public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
}
