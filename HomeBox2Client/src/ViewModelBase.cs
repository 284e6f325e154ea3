/*
 * Base for view models that fill themselves from JSON through SetParams and track unsaved edits.
 * MonitorProperty subscribes to a property's changed flag and keeps every currently changed
 * property in a collection, and IsValueChanged follows whether that collection is empty. Revert
 * sets each changed property back to its baseline, and Dispose releases all monitoring
 * subscriptions. MonitoredReactiveProperty provides the flag by comparing its value with the one
 * it held when first observed.
 */
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HomeBox2Client
{
    public abstract partial class ViewModelBase : DependencyObject, IValueChangeObserevable, IDisposable
    {
        /// <summary>
        /// The getter reads the reactive copy; the setter writes both it and the dependency
        /// property, so bindings and BeginValueChangeObserving subscribers see the same state.
        /// </summary>
        public bool IsValueChanged
        {
            get { return _isValueChanged.Value; }

            private set
            {
                SetValue(IsValueChangedProperty, value);
                _isValueChanged.Value = value;
            }
        }

        public static readonly DependencyProperty IsValueChangedProperty = 
            DependencyProperty.Register("IsValueChanged", typeof(bool), typeof(ViewModelBase));
        
        ReactiveProperty<bool> _isValueChanged;

        ReactiveCollection<IValueChangeObserevable> valueChangedCollection;

        Action dispose;

        public IEnumerable<IValueChangeObserevable> ChangedValues => valueChangedCollection;

        public ReactiveProperty<bool> IsLoading { get; }

        /// <summary>
        /// IsValueChanged follows whether any monitored property or view model is changed.
        /// </summary>
        protected ViewModelBase()
        {
            _isValueChanged = new ReactiveProperty<bool>(false);
            valueChangedCollection = new ReactiveCollection<IValueChangeObserevable>();
            // Runs on every add or remove, so IsValueChanged turns false when the last changed
            // property is reverted.
            valueChangedCollection.CollectionChanged += (_, __) => IsValueChanged = valueChangedCollection.Count != 0;
            IsLoading = new ReactiveProperty<bool>(false);
            dispose = () => { };
        }

        public void Dispose()
        {
            dispose();
        }

        protected abstract void SetParams(JToken json);


        public void Init(JToken json)
        {
            SetParams(json);
        }

        public IDisposable BeginValueChangeObserving(Action<bool> observer)
        {
            // A ReactiveProperty replays its value, so the observer is called at once with the
            // current state.
            return _isValueChanged.Subscribe(observer);
        }

        public void Revert()
        {
            // ToArray is needed because each Revert makes the property report unchanged, which
            // removes it from the collection mid-loop; enumerating the live collection would
            // throw.
            foreach(var prop in valueChangedCollection.ToArray())
            {
                prop.Revert();
            }
        }

        /// <summary>
        /// On a MonitoredReactiveProperty the first call fixes the baseline, so call this after the
        /// loaded value is set.
        /// </summary>
        public void MonitorProperty(IValueChangeObserevable prop)
        {
            var d = prop.BeginValueChangeObserving(isValueChanged =>
            {
                if(isValueChanged)
                {
                    valueChangedCollection.Add(prop);
                }
                else
                {
                    valueChangedCollection.Remove(prop);
                }
            });

            dispose += d.Dispose;
        }

        /// <summary>
        /// The family name comes first: ("A", "B") gives "B A". A single non-empty part is returned
        /// alone, and two empty parts give an empty string.
        /// </summary>
        public static string ConcatName(string firstName, string familyName)
        {
            var fn = !string.IsNullOrEmpty(firstName);
            var ln = !string.IsNullOrEmpty(familyName);

            if (fn && ln)
            {
                return familyName + " " + firstName;
            }
            else if (fn)
            {
                return firstName;
            }
            else if (ln)
            {
                return familyName;
            }

            return "";
        }

        protected static void TrySetValue<T>(ReactiveProperty<T> prop, JToken json, string key)
        {
            // The current value is the fallback, so a missing key leaves the property unchanged.
            prop.Value = json.TryGetValue(key, prop.Value);
        }

        //ReactivePropertyはValueの切り替えイベントが通知されないため、独自で拡張。
        //ただし、相手方に通知するのは大変な為、ReactivePropertyはValueの通知には使用しないこと。
        public partial class MonitoredReactiveProperty<T> : ReactiveProperty<T>, IValueChangeObserevable, IDisposable
        {
            Action dispose;
            T initValue;

            public MonitoredReactiveProperty(T defaultValue = default(T)) : base(defaultValue)
            {
                dispose = () => { };
            }

            /// <summary>
            /// The first call takes the current value as the baseline; IsValueChanged is true while
            /// Value differs from it.
            /// </summary>
            public IDisposable BeginValueChangeObserving(Action<bool> observer)
            {
                if (IsValueChangedObservable == null)
                {
                    initValue = Value;
                    IsValueChangedObservable = new ReactiveProperty<bool>(false);
                    // Default equality decides the flag, so writing the baseline back clears it.
                    // The replayed current value sets the flag to false at once.
                    var d = this.Subscribe(v => IsValueChangedObservable.Value = IsValueChanged = !EqualityComparer<T>.Default.Equals(v, initValue));
                    dispose += d.Dispose;
                    dispose += IsValueChangedObservable.Dispose;
                }
                return IsValueChangedObservable.Subscribe(observer);
            }

            public ReactiveProperty<bool> IsValueChangedObservable { get; private set; }

            public bool IsValueChanged { get; private set; }

            /// <summary>
            /// Does nothing before observation has begun, since no baseline exists yet.
            /// </summary>
            public void Revert()
            {
                if(IsValueChangedObservable == null)
                {
                    return;
                }

                Value = initValue;
            }

            public void Dispose()
            {
                dispose();
            }
        }


    }
}
