/*
 * Re-raises model-level notifications as two events: ValueChanged carries a command enum paired
 * with a value, and CommandReceived carries a UI_CMD with a sender. Each public method logs the
 * command, builds the argument and passes it to its protected overload, which calls the handler
 * only if one is attached.
 */
using System;
using System.Collections.Generic;
using ConnLib.Log;
using Utility;

namespace VideoWallApp
{
    public class BaseModel : ViewModel
    {
        #region [Event for External Request]
        public PostHandler<KeyValuePair<Enum, object>> ValueChanged;
        public PostHandler<UI_CMD> CommandReceived;
        public virtual void OnValueChanged(Enum cmd, object value)
        {
            PrintLog.Log("cmd = {0}", cmd.ToString());
            var arg = new KeyValuePair<Enum, object>(cmd, value);
            OnValueChanged(this, arg);
        }
        protected virtual void OnValueChanged(object sender, KeyValuePair<Enum, object> arg)
        {
            if (this.ValueChanged != null) this.ValueChanged(sender, arg);
        }
        public virtual void OnCommandReceived(Enum cmd, object value = null)
        {
            PrintLog.Log("cmd = {0}", cmd.ToString());
            // With no value given, the model itself becomes the sender.
            value = value == null ? this : value;
            // Unboxing to UI_CMD throws InvalidCastException if cmd belongs to any other enum
            // type.
            OnCommandReceived(value, (UI_CMD)cmd);
        }
        protected virtual void OnCommandReceived(object sender, UI_CMD cmd)
        {
            if (this.CommandReceived != null) this.CommandReceived(sender, cmd);
        }
        #endregion
        public virtual void Dispose()
        {

        }
    }
}
