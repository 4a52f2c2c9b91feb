// Stand-in for Crestron's driver SDK (provided by the Crestron host, not served by any registry):
// the host applies a configuration step by running the callback the driver gave the controller.

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using System;
using System.Collections.Generic;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction
        {
            Validate,
            Edit
        }

        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

        public DataDrivenConfigurationController(Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            this.apply = apply;
        }

        public ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return apply(action, stepId, values);
        }
    }
}
