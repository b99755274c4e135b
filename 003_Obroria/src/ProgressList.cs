namespace Obroria
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A list of progress provider.
    /// </summary>
    public class ProgressList : ProgressProviderBase, IList<IProgressProvider>
    {
        #region Properties

        /// <summary>
        /// Gets the duration.
        /// </summary>
        public override TimeSpan Duration
        {
            // The total is a plain sum over the children. With no children it is zero.
            get
            {
                //Calcula el tiempo de ejecución sumando los tiempos de ejecución de todos los eventos.
                long ticks = _progressList.Sum(progressState => progressState.Duration.Ticks);
                // Sum over long ticks can overflow with extreme durations, which throws inside
                // checked LINQ.
                return TimeSpan.FromTicks(ticks);
            }

            // Duration is always derived, so setting it throws.
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        public override TimeSpan ElapsedTime
        {
            // The elapsed time is summed the same way as Duration.
            get
            {
                //Calcula el tiempo de ejecución sumando los tiempos de ejecución de todos los eventos.
                long ticks = _progressList.Sum(progressState => progressState.ElapsedTime.Ticks);
                return TimeSpan.FromTicks(ticks);
            }

            // ElapsedTime cannot be set.
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the remaining time.
        /// </summary>
        public override TimeSpan RemainingTime
        {
            // The result is clamped at zero, so a child that runs over never gives a negative
            // remaining time.
            get { return Duration > ElapsedTime ? Duration - ElapsedTime : TimeSpan.Zero; }
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        public override double Progress
        {
            // If any time is known, progress is time-weighted. Otherwise it is the plain average
            // of the children.
            get
            {
                double progress;
                // Duration is read several times and is recomputed each time it is read.
                if (Duration != TimeSpan.Zero)
                    progress = Duration.Ticks > 0L ? 100d * ElapsedTime.Ticks / Duration.Ticks : 0;
                else
                {
                    // An empty list reports 0 instead of dividing by zero.
                    if (this._progressList.Count == 0) return 0.0;
                    // Example: children at 20 and 80 give 50.
                    progress = this._progressList.Sum(progressState => progressState.Progress) / this._progressList.Count;
                }

                // The result is clamped to the range 0 to 100.
                return Math.Min(Math.Max(0d, progress), 100d);
            }

            // Progress cannot be set.
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the number of progress providers.
        /// </summary>
        public int Count { get { return _progressList.Count; } }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection{T}"/> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // The list is always writable, although the aggregate properties cannot be set.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the progress finished.
        /// </summary>
        public override bool IsDefined
        {
            get
            {
                return _isDefined;
            }

            set
            {
                // The Changed event fires only on a real change.
                if (_isDefined == value) return;

                _isDefined = value;
                OnChanged();
            }
        }
        #endregion

        /// <summary>
        /// IsDefined starts true for the list.
        /// </summary>
        public ProgressList(string statusText = "")
            : base(statusText)
        {
            _isDefined = true;
        }

        public IProgressProvider this[int index]
        {
            get
            {
                // A bad index throws ArgumentOutOfRangeException from List.
                return this._progressList[index];
            }

            set
            {
                // The old item is detached before it is replaced, so it no longer raises events on this list.
                this._progressList[index].Changed -= this.ItemProgressChanged;
                this._progressList[index].Finished -= this.ItemFinished;
                this._progressList[index] = value;
                // The setter subscribes without first unsubscribing the new item. Assigning an
                // item that is already in the list doubles its events.
                value.Changed += this.ItemProgressChanged;
                // IsFinished is recalculated after a replacement.
                value.Finished += this.ItemFinished;
                this.UpdateIsFinished();
                OnChanged();
            }
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public override void Reset()
        {
            // Reset clears the list, which detaches the children instead of resetting them.
            Clear();
        }

        /// <summary>
        /// Called when finished.
        /// </summary>
        public override void Finish()
        {
            // Each child's Finish may raise Finished, and every one of those recalculates
            // IsFinished.
            foreach (IProgressProvider progressState in _progressList)
                progressState.Finish();

            // Finished is raised on the list itself once all children have been told to finish.
            OnFinished();
        }

        /// <summary>Returns an enumerator that iterates through the progress providers.</summary>
        public IEnumerator<IProgressProvider> GetEnumerator()
        {
            return this._progressList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>Adds the specified progress provider.</summary>
        /// <param name="progressProvider">The progress provider to add.</param>
        public void Add(IProgressProvider progressProvider)
        {
            // A null provider is added first and then throws on subscription, leaving the null in
            // the list.
            _progressList.Add(progressProvider);
            // Subscribing to a child lets its changes bubble up to this list.
            progressProvider.Changed += this.ItemProgressChanged;
            progressProvider.Finished += this.ItemFinished;
            // IsFinished is recalculated, since an unfinished child makes the list unfinished.
            this.UpdateIsFinished();
            OnChanged();
        }

        /// <summary>Removes all progress providers from the list.</summary>
        public void Clear()
        {
            // Every child is detached before clearing, so cleared children no longer raise events
            // on this list.
            foreach (var progressProvider in _progressList)
            {
                progressProvider.Changed -= this.ItemProgressChanged;
                progressProvider.Finished -= this.ItemFinished;
            }

            _progressList.Clear();
            // An empty list counts as finished, because All over no items is true.
            this.UpdateIsFinished();
            OnChanged();
        }

        /// <summary>Determines whether the list contains a specific progress provider in the collection.</summary>
        /// <returns>True if this progress provider is in the list, otherwise false.</returns>
        public bool Contains(IProgressProvider progressProvider)
        {
            return this._progressList.Contains(progressProvider);
        }

        /// <summary>Copies the elements of the list to an array, starting at a particular Array index.</summary>
        /// <param name="array">Array istensible as the destination of the elements copied from list.</param>
        /// <param name="arrayIndex">Index in array at which copying begins.</param>
        public void CopyTo(IProgressProvider[] array, int arrayIndex)
        {
            // This copies the provider references, not the providers.
            this._progressList.CopyTo(array, arrayIndex);
        }

        /// <summary>Removes the first occurrence of a specific progress provider from the list.</summary>
        /// <returns>True if progress provider was successfully removed from list, otherwise False. This method also returns False if progress provider is not found in the original list.</returns>
        public bool Remove(IProgressProvider progressProvider)
        {
            // Handlers are removed even when the provider is not in the list. Removing them is
            // harmless then.
            progressProvider.Changed -= this.ItemProgressChanged;
            progressProvider.Finished -= this.ItemFinished;
            // If the same provider was added twice, one copy stays but loses its handlers.
            var isRemoved = this._progressList.Remove(progressProvider);
            this.UpdateIsFinished();
            OnChanged();
            return isRemoved;
        }

        /// <summary>Determines the zero-based index of a specified progress provider in the <see cref="ProgressList"/>."/>. </summary>
        public int IndexOf(IProgressProvider progressProvider)
        {
            // Matching uses the provider's Equals.
            return this._progressList.IndexOf(progressProvider);
        }

        /// <summary>Inserts a progress provider at a specific index of the <see cref="ProgressList"/>."/>. </summary>
        public void Insert(int index, IProgressProvider progressProvider)
        {
            // These subscriptions happen before Insert. A bad index then throws and leaves the
            // handlers attached.
            progressProvider.Changed += this.ItemProgressChanged;
            progressProvider.Finished += this.ItemFinished;
            this._progressList.Insert(index, progressProvider);
            this.UpdateIsFinished();
            OnChanged();
        }

        /// <summary>Removes the progress provider at a specific index of the list.</summary>
        /// <param name="index">Index to remove the progress provider of the list from.</param>
        /// <exception cref="ArgumentOutOfRangeException">The specified index does not have an item assigned.</exception>
        public void RemoveAt(int index)
        {
            // The indexer is read before removal. A bad index throws before anything changes.
            this[index].Changed -= this.ItemProgressChanged;
            this[index].Finished -= this.ItemFinished;
            this._progressList.RemoveAt(index);
            this.UpdateIsFinished();
            OnChanged();
        }

        /// <summary>
        /// Signals a change of this list when the progress of one of its progress providers changed.
        /// </summary>
        private void ItemProgressChanged(object sender, EventArgs e)
        {
            // Any child change is reported as a change of the whole list.
            OnChanged();
        }

        /// <summary>
        /// Raises the <see cref="ProgressProviderBase.Finished"/> event if all progress is finished.
        /// </summary>
        private void ItemFinished(object sender, EventArgs e)
        {
            // This only recalculates the state. The base class decides whether Finished is raised.
            UpdateIsFinished();
        }

        /// <summary>
        /// Updates the <see cref="ProgressProviderBase.IsFinished"/> property after any change in
        /// the <see cref="IProgressProvider.IsFinished "/> property of its progress providers.
        /// </summary>
        private void UpdateIsFinished()
        {
            // The list is finished only when every child is. An empty list counts as finished.
            IsFinished = this._progressList.All(progressProvider => progressProvider.IsFinished);
        }

        #region Private Members

        /// <summary>
        /// _isDefined is not derived from the children.
        /// </summary>
        private bool _isDefined;

        /// <summary>Progress providers.</summary>
        private List<IProgressProvider> _progressList = new List<IProgressProvider>();
        #endregion
    }
}
