namespace Lorrevia.Utils
{
    /// <summary>
    /// A result that a task fills in later; Value holds it.
    /// </summary>
    public class Future<T>
    {
        public Future()
        {
        }

        public Future(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static implicit operator T(Future<T> future) => future.Value;
    }

    /// <summary>
    /// A result with a second part (such as an error).
    /// </summary>
    public class Future<T, T2> : Future<T>
    {
        public T2 Value2 { get; set; }
    }

    public class Future<T, T2, T3> : Future<T, T2>
    {
    }
}
