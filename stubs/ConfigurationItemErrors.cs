// Stand-in for Crestron's driver SDK (provided by the Crestron host, not served by any registry):
// the errors of one configuration apply, an error text per item id.

using System.Collections.Generic;

namespace Crestron.DeviceDrivers.EntityModel
{
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors)
        {
        }
    }
}
