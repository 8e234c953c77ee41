/*
 * Wraps WinForms event callbacks so they run only while forwarding is enabled. This lets code fill
 * controls without triggering its own change handlers. BlockEvents turns forwarding off until the
 * returned Reverter is disposed.
 */
using System;
using System.Windows.Forms;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface {
  public sealed class EventHelper
  {
    private bool _enabled = true;

    public EventHandler Changed(Action changed) => (s,e) => {
      if (this._enabled) changed();
    };

    public EventHandler TextChanged(Action<string> newText) => (s, e) =>
    {
      // The sender must be a Control. The other factories likewise cast to ComboBox, RadioButton
      // or CheckBox and throw InvalidCastException for other senders.
      if (this._enabled) newText(((Control) s).Text);
    };

    public EventHandler SelectedValueChanged<T>(Action<T> newItem) => (s, e) =>
    {
      // If nothing is selected and T is a value type, the cast throws.
      if (this._enabled) newItem((T) ((ComboBox) s).SelectedItem);
    };

    public EventHandler RadioChecked(Action onChecked) => (s, e) => {
      // Runs only for the button that became checked, not for the one that was cleared.
      if (this._enabled && ((RadioButton)s).Checked) onChecked();
    };

    public EventHandler CheckChecked(Action<bool> onChanged) => (s, e) => {
      if (this._enabled) onChanged(((CheckBox)s).Checked);
    };

    public Reverter BlockEvents() => new Reverter(this);
    public readonly struct Reverter : IDisposable
    {
      private readonly EventHelper _self;
      private readonly bool        _old;

      public Reverter(EventHelper self) {
        this._self = self ?? throw new ArgumentNullException(nameof(self));
        // Saving the previous state keeps nested blocks correct: the outer block saves true and
        // the inner one saves false, so disposing the inner block leaves events off until the
        // outer block restores true.
        this._old = this._self._enabled;
        this._self._enabled = false;
      }

      public void Dispose() {
        this._self._enabled = this._old;
      }
    }
  }
}
