using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Host;

using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// What a device list needs from the extension that owns it.
    /// </summary>
    public interface ICPLLCOwner
    {
        /// <summary>
        /// The configuration items the host is offered, and their values.
        /// </summary>
        CPLLCSDKNamedData nd { get; }

        /// <summary>
        /// How the host applies configuration; set by the list that establishes the attributes.
        /// </summary>
        DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>
        /// What the host's panel shows, by name.
        /// </summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// What the host can call, by name.
        /// </summary>
        IDictionary<string, Action> Actions { get; }
    }
}
