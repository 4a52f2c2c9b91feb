// Plays the Crestron host's part for the UDPSend driver: creates it, applies one configuration,
// shows the panel's buttons and delivers presses read from standard input.
//   dotnet run --project example -- <host> <port> "<button text>" ...
// Input: a button number presses it; "debug on" / "debug off" switch the driver's UDP lines.

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Wildcard.UDPSend;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <host> <port> \"<button text>\" ...");
    return 2;
}

using var driver = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());

var buttons = driver.nd.Items.Where(i => i.StepId != "IPAddress" && i.StepId != CPLLCSDKExtension.VersionID).ToList();
var values = new Dictionary<string, DriverEntityValue?>
{
    ["IPAddress"] = new DriverEntityValue(args[0]),
    ["Port"] = new DriverEntityValue(args[1])
};
for (int i = 2; i < args.Length && i - 2 < buttons.Count; i++)
    values[buttons[i - 2].Id] = new DriverEntityValue(args[i]);

var errors = driver.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Validate, null, values);
foreach (var error in errors ?? new Dictionary<string, string>())
    Console.WriteLine($"error {error.Key}: {error.Value}");

driver.onInitialize();
for (int n = 1; n <= buttons.Count; n++)
{
    if ((bool)driver.Properties[buttons[n - 1].Id + ".Shown"])
        Console.WriteLine($"button {n}: {driver.Properties[buttons[n - 1].Id + ".Label"]}");
}

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "debug on" || line == "debug off")
        driver.debuggingChanged(line == "debug on");
    else if (int.TryParse(line, out int n) && n >= 1 && n <= buttons.Count && driver.Actions.TryGetValue(buttons[n - 1].Id, out var press))
        press();
}

return 0;
