using System;

namespace ELREVIA.OpcUaClientEditor.Utilities
{
    /// <summary>
    /// Either a value or the exception that stands for its failure; an exception converts to an error.
    /// </summary>
    public sealed class ErrorOr<T>
    {
        private readonly T _value;

        public ErrorOr(T value)
        {
            _value = value;
        }

        public ErrorOr(Exception error)
        {
            Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        public Exception Error { get; }

        public bool HasError => Error != null;

        public T Value => HasError ? throw new InvalidOperationException("No value, see Error.", Error) : _value;

        public static implicit operator ErrorOr<T>(Exception error)
        {
            return new ErrorOr<T>(error);
        }
    }

    public static class ErrorOr
    {
        public static ErrorOr<T> FromValue<T>(T value)
        {
            return new ErrorOr<T>(value);
        }

        /// <summary>
        /// Applies the function to the value; an error is passed on unchanged.
        /// </summary>
        public static ErrorOr<TResult> Apply2<T, TResult>(ErrorOr<T> input, Func<T, ErrorOr<TResult>> function)
        {
            return input.HasError ? new ErrorOr<TResult>(input.Error) : function(input.Value);
        }
    }
}
