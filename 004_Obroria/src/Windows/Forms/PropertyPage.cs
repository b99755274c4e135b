/*
 * Base control for settings pages that tracks unsaved changes, expert mode and selection.
 * Subclasses set Changed, which raises ChangedChanged only on an actual transition. Accept needs
 * Changed to be true; it calls AcceptCore and clears Changed when that succeeds. Changing
 * ExpertMode calls UpdateLayout, and changing IsSelected calls OnPageSelected or OnPageDeselected.
 */
using System;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public class PropertyPage : UserControl
    {
        private bool _expertMode;
        private bool _changed;
        private bool _isSelected;

        public bool ExpertMode
        {
            get { return _expertMode; }
            set
            {
                if (_expertMode != value)
                {
                    _expertMode = value;
                    this.UpdateLayout();
                }
            }
        }

        public bool Accept()
        {
            // Calling Accept with no pending changes throws, so callers check Changed first.
            if (!_changed)
                throw new InvalidOperationException();

            var result = this.AcceptCore();
            // A false result from AcceptCore leaves Changed set, so the page still counts as
            // modified.
            if (result)
                this.Changed = false;
            return result;
        }

        public virtual bool HandleErrors()
        {
            // The base implementation always throws, so only an override can be called without an
            // exception.
            throw new InvalidOperationException();
        }

        public event EventHandler ChangedChanged;
        public bool Changed
        {
            get { return _changed; }
            protected set
            {
                if (_changed != value)
                {
                    _changed = value;
                    OnChangedChanged();
                }
            }
        }

        public virtual void OnPageSelected() { }
        public virtual void OnPageDeselected() { }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // The field is updated before the callback, so handlers already see the new
                    // IsSelected value.
                    if (IsSelected)
                        OnPageSelected();
                    else
                        OnPageDeselected();
                }
            }
        }

        // non-public methods
        protected virtual bool AcceptCore()
        {
            return true;
        }

        protected virtual void UpdateLayout()
        {
        }

        protected void OnChangedChanged()
        {
            EventsHelper.Raise(ChangedChanged, this, new EventArgs());
        }
    }
}
