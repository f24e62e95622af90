// Replacement for UniRx (a reactive library for Unity). It is not UniRx: it holds only the members
// this project calls and hands the work on to the NuGet package System.Reactive. Its operators take
// and give a Stream, so that they are found with `using UniRx;` alone and are chosen over
// System.Reactive's where both are imported.
using System;
using System.Reactive.Subjects;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx {
    public class Stream<T> : IObservable<T> {
        private readonly IObservable<T> i_source;

        public Stream(IObservable<T> _source) {
            i_source = _source;
        }

        public IDisposable Subscribe(IObserver<T> _observer) => i_source.Subscribe(_observer);
    }

    // a subscriber gets the current value at once, then each value set.
    public class ReactiveProperty<T> : Stream<T> {
        private readonly BehaviorSubject<T> i_subject;

        public ReactiveProperty(T _value) : this(new BehaviorSubject<T>(_value)) {
        }

        private ReactiveProperty(BehaviorSubject<T> _subject) : base(_subject) {
            i_subject = _subject;
        }

        public T Value {
            get => i_subject.Value;
            set => i_subject.OnNext(value);
        }
    }

    public class StringReactiveProperty : ReactiveProperty<string> {
        public StringReactiveProperty(string _value) : base(_value) {
        }
    }

    public static class Observable {
        public static Stream<T> DistinctUntilChanged<T>(this Stream<T> _source) => new Stream<T>(Rx.DistinctUntilChanged(_source));

        public static Stream<T> Where<T>(this Stream<T> _source, Func<T, bool> _predicate) => new Stream<T>(Rx.Where(_source, _predicate));

        public static IDisposable Subscribe<T>(this Stream<T> _source, Action<T> _next) => ObservableExtensions.Subscribe(_source, _next);
    }
}
