// Stand-in for the maker's FrontIT.Monads / QuaroRen.Monads library (not served): a small
// working Maybe written for this project. The one type lives in FrontIT.Monads.
using System;

namespace FrontIT.Monads
{
    public struct Maybe<T>
    {
        private readonly T _value;

        internal Maybe(T value)
        {
            _value = value;
            HasValue = true;
        }

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue) throw new InvalidOperationException("Maybe has no value");
                return _value;
            }
        }

        public T Resolve(T fallback) => HasValue ? _value : fallback;

        public TResult MatchWith<TResult>(Func<T, TResult> some, Func<TResult> none) => HasValue ? some(_value) : none();
    }

    public static class Maybe
    {
        public static Maybe<T> None<T>() => new Maybe<T>();

        public static Maybe<T> Some<T>(T value) => new Maybe<T>(value);

        /// <summary>
        /// A null reference gives None.
        /// </summary>
        public static Maybe<T> ToMaybe<T>(this T value) => value == null ? new Maybe<T>() : new Maybe<T>(value);
    }
}
