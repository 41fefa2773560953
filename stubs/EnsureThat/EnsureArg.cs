// Stand-in for the EnsureThat package, which NuGet does not serve here: only the guards this repository calls.
namespace EnsureThat
{
    public static class EnsureArg
    {
        public static T IsNotNull<T>(T value, string? paramName = null)
        {
            if (value is null)
                throw new ArgumentNullException(paramName);
            return value;
        }

        public static T IsGt<T>(T value, T limit, string? paramName = null) where T : IComparable<T>
        {
            if (value.CompareTo(limit) <= 0)
                throw new ArgumentOutOfRangeException(paramName, value, $"Value must be greater than {limit}.");
            return value;
        }

        public static string IsNotNullOrEmpty(string? value, string? paramName = null)
        {
            IsNotNull(value, paramName);
            if (value!.Length == 0)
                throw new ArgumentException("Value must not be empty.", paramName);
            return value;
        }

        public static string IsNotNullOrWhiteSpace(string? value, string? paramName = null)
        {
            IsNotNull(value, paramName);
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value must not be empty or white space.", paramName);
            return value!;
        }

        public static T Is<T>(T value, T expected, string? paramName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(value, expected))
                throw new ArgumentException($"Value must be {expected}.", paramName);
            return value;
        }
    }

    public static class Ensure
    {
        public static Param<T> That<T>(T value, string? paramName = null) => new(value, paramName);
    }

    public readonly struct Param<T>(T value, string? name)
    {
        public T Value { get; } = value;
        public string? Name { get; } = name;

        public Param<T> IsNotNull()
        {
            EnsureArg.IsNotNull(Value, Name);
            return this;
        }
    }
}
