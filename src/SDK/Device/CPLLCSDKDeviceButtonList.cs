using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A list of configurable buttons, numbered from 1, owned by an extension. Button n is
    /// configured by the text item "item.n", "label,icon,parameters...", and pressed by the
    /// owner's action of that name; the panel reads "item.n.Label", ".Icon", ".Shown" and ".Active".
    /// </summary>
    public class CPLLCSDKDeviceButtonList : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<int> onButtonPressed;

        public string[] Parameters = new string[0];
        public string Example = string.Empty;

        protected readonly string name;
        protected readonly int number;
        protected CPLLCSDKExtensionUIButtonList _list;

        private string[] texts;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
        {
            Owner = owner;
            Device = device;
            name = item;
            this.number = number;
            texts = new string[number];
        }

        public ICPLLCOwner Owner { get; }
        public SOLNOTECListButtonsDevice Device { get; }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"#{number} {name} List[{item}]");
            return new CPLLCSDKExtensionUIButtonList(Owner, Device.coverType, 100, item, number);
        }

        /// <summary>
        /// Offers one text item a button in the configuration step named after the list, and has
        /// the host's configuration apply run apply.
        /// </summary>
        public void establishAttributes(Func<DataDrivenConfigurationController.ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            string prompt = "Label,Icon," + string.Join(",", Parameters) + " e.g. " + Example;

            for (int n = 1; n <= number; n++)
                Owner.nd.define(name, key(n), $"Button {n}: {prompt}", null);

            Owner.ConfigurationController = new DataDrivenConfigurationController(apply);
        }

        /// <summary>
        /// Every button starts hidden and inactive.
        /// </summary>
        public void establishProperties()
        {
            for (int n = 1; n <= number; n++)
                publish(n, string.Empty, string.Empty, false);

            updateUI();
        }

        public void Link()
        {
            _list = newList(name, number);
        }

        public void RetrieveAttributes()
        {
            for (int n = 1; n <= number; n++)
                texts[n - 1] = Owner.nd.getString(key(n));
        }

        /// <summary>
        /// A press goes to the UI list first, which hands it on to onButtonPressed (establishEvents).
        /// </summary>
        public void establishActions()
        {
            for (int n = 1; n <= number; n++)
            {
                int button = n;
                Owner.Actions[key(n)] = () => _list?.press(button);
            }
        }

        public void establishEvents()
        {
            if (_list != null)
                _list.onPressed = pressed;
        }

        /// <summary>
        /// Sets each button of the UI list from its text; a button with no text is hidden.
        /// </summary>
        public void handleInitialization()
        {
            if (_list == null)
                return;

            for (int n = 1; n <= number; n++)
            {
                string[] values = getValues(n);
                _list.setButton(n, values.Length > 0 ? values[0] : string.Empty, values.Length > 1 ? values[1] : string.Empty, values.Length > 0);
            }
        }

        public void updateUIInitialize()
        {
            if (_list == null)
                return;

            for (int n = 1; n <= number; n++)
                publish(n, _list.Labels[n - 1], _list.Icons[n - 1], _list.Shown[n - 1]);

            updateUI();
        }

        public void updateUI()
        {
            for (int n = 1; n <= number; n++)
                Owner.Properties[key(n) + ".Active"] = _list != null && _list.Active[n - 1];
        }

        /// <summary>
        /// The comma separated values of a button's text; none when it has no text.
        /// </summary>
        public string[] getValues(int button)
        {
            string text = texts[button - 1];
            return string.IsNullOrEmpty(text) ? new string[0] : text.Split(',');
        }

        public void Dispose()
        {
            for (int n = 1; n <= number; n++)
                Owner.Actions.Remove(key(n));

            if (_list != null)
                _list.onPressed = null;
            _list = null;
        }

        private void pressed(int button)
        {
            try
            {
                onButtonPressed?.Invoke(button);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{name}.pressed() button = {button}", e);
            }
        }

        private void publish(int button, string label, string icon, bool shown)
        {
            Owner.Properties[key(button) + ".Label"] = label;
            Owner.Properties[key(button) + ".Icon"] = icon;
            Owner.Properties[key(button) + ".Shown"] = shown;
        }

        private string key(int button)
        {
            return $"{name}.{button}";
        }
    }
}
