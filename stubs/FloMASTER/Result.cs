// Stand-in for FloMASTER's own FloMASTER.Functional.Extensions library (not served): only the members this project calls.
using System;

namespace FloMASTER.Functional.Extensions
{
    public sealed class Result<T>
    {
        internal Result(bool isSuccess, T value, string error)
        {
            this.IsSuccess = isSuccess;
            this.Value     = value;
            this.Error     = error;
        }

        internal bool IsSuccess { get; }

        internal T Value { get; }

        public string Error { get; }
    }

    public static class Result
    {
        public static Result<T> Ok<T>(T value) => new Result<T>(true, value, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(false, default(T), error);
    }

    public static class ResultExtensions
    {
        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, Result<K>> func)
        {
            return result.IsSuccess ? func(result.Value) : Result.Fail<K>(result.Error);
        }

        public static Result<T> OnFailure<T>(this Result<T> result, Action<Result<T>> action)
        {
            if (!result.IsSuccess)
            {
                action(result);
            }

            return result;
        }

        public static T UnwrapOrDefault<T>(this Result<T> result, T defaultValue = default(T))
        {
            return result.IsSuccess ? result.Value : defaultValue;
        }
    }
}
