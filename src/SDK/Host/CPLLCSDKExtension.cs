using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.Support;

using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// Base of a driver that the Crestron host loads. It keeps the configuration (nd) and the
    /// errors of the last apply (eDict), and owns what the host's panel shows and can call.
    /// </summary>
    public class CPLLCSDKExtension : ICPLLCOwner, IDisposable
    {
        /// <summary>
        /// The driver's name: the name of the assembly that it is built into.
        /// </summary>
        public static readonly string MyName = typeof(CPLLCSDKExtension).Assembly.GetName().Name;
        public const string VersionID = "Version";

        public Action<string> onConsole;

        /// <summary>
        /// Raised when the configuration has changed what the panel shows.
        /// </summary>
        public event EventHandler DefinitionChanged;

        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();

        private readonly string name;

        public CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECListButtonsDevice device, CPLLCSDKDeviceSettings settings, string name)
        {
            this.name = name;
            onConsole = toConsole;

            Device = device;
            device.coverType = settings.coverType;

            if (settings.isTcp)
            {
                nd.define("IPAddress", "IPAddress", "IP address or host name", new DriverEntityValue(settings.defHost));
                nd.define("IPAddress", "Port", "Port", new DriverEntityValue(settings.defPort));
            }

            nd.define(VersionID, VersionID, "Version", new DriverEntityValue(GetType().Assembly.GetName().Version.ToString()));
        }

        public SOLNOTECListButtonsDevice Device { get; }
        public CPLLCSDKNamedData nd { get; } = new CPLLCSDKNamedData();
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public IDictionary<string, Action> Actions { get; } = new Dictionary<string, Action>();

        /// <summary>
        /// On while the flag file MyName.testing exists in SOLNOTEC's folder (SOLNOTECFile.SetFlag).
        /// </summary>
        public bool isTesting
        {
            get { return SOLNOTECFile.Exists(SOLNOTECFile.getSOLNOTECDirectory, MyName + ".testing"); }
        }

        public void toConsole(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes where and what went wrong; never throws.
        /// </summary>
        public void onException(string where, Exception e)
        {
            try { toConsole($"{where} {e.GetType().Name}: {e.Message}"); } catch { }
        }

        public virtual void debuggingChanged(bool on)
        {
            onConsole = on ? toConsole : null;
        }

        public virtual void onInitialize()
        {
            onConsole?.Invoke($"{name}.onInitialize()");
        }

        public virtual void onUpdate()
        {
            onConsole?.Invoke($"{name}.onUpdate()");
        }

        public virtual void Dispose()
        {
            ConfigurationController = null;
            DefinitionChanged = null;
        }

        /// <summary>
        /// Clears the errors of the last apply and records the values.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();
            nd.set(stepId, values);

            return handleApplyConfigurationItemsReturn();
        }

        protected void invalidIPAddress()
        {
            eDict["IPAddress"] = "Enter a host, and a port from 1 to 65535";
        }

        /// <summary>
        /// The errors collected in eDict, or null when there are none.
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        protected void RaiseDefinitionChangedEvent()
        {
            DefinitionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void onEnd()
        {
            onConsole?.Invoke($"{name}.onEnd() configuration applied");
        }
    }
}
