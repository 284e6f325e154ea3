using System;

namespace HomeBox2Client
{
    /// <summary>
    /// A value, or a view model of values, whose changes against a baseline are tracked.
    /// </summary>
    public interface IValueChangeObserevable
    {
        /// <summary>
        /// True while the value differs from its baseline.
        /// </summary>
        bool IsValueChanged { get; }

        /// <summary>
        /// Puts the baseline back.
        /// </summary>
        void Revert();

        /// <summary>
        /// The observer hears the current state at once and then every change of it, until the
        /// returned subscription is disposed.
        /// </summary>
        IDisposable BeginValueChangeObserving(Action<bool> observer);
    }
}
