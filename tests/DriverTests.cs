/*
 * Drives the UDPSend driver the way the host does: applies values through ConfigurationController,
 * calls onInitialize, runs Actions, and checks what reaches a loopback UdpClient. xUnit builds a
 * fresh instance per test, so each test gets its own driver and receiver, and Dispose frees both.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Wildcard.UDPSend;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class DriverTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and the 5000 ms timeout makes receive throw
        /// instead of hanging when no datagram arrives.
        /// </summary>
        private readonly UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
        private readonly Extension driver = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());

        private int port => ((IPEndPoint)receiver.Client.LocalEndPoint).Port;

        public void Dispose()
        {
            driver.Dispose();
            receiver.Dispose();
        }

        /// <summary>
        /// Button text n goes to item Wildcard.UDPSend.n, and Port is the receiver's own port, so
        /// sends land here; stepId is null.
        /// </summary>
        private ConfigurationItemErrors apply(string host, params string[] buttons)
        {
            var values = new Dictionary<string, DriverEntityValue?> { ["IPAddress"] = new DriverEntityValue(host), ["Port"] = new DriverEntityValue(port) };
            for (int n = 1; n <= buttons.Length; n++)
                values["Wildcard.UDPSend." + n] = new DriverEntityValue(buttons[n - 1]);

            return driver.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Validate, null, values);
        }

        private byte[] receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            return receiver.Receive(ref from);
        }

        [Fact]
        public void PressedButtonsSendTheirPayloadsToTheConfiguredHost()
        {
            // Before any apply, the driver offers its default host and port, and a prompt built
            // from its parameters and example.
            Assert.Equal("192.168.1.17", driver.nd.getString("IPAddress"));
            Assert.Equal(9000, driver.nd.getLong("Port"));
            Assert.Contains("ParmOne,ParmTwo,ParmThree e.g. IncrementVolume,57,CD,All", driver.nd.Items.Find(i => i.Id == "Wildcard.UDPSend.1").Prompt);
            Assert.Equal("borders", driver.Device.coverType);

            bool changed = false;
            driver.DefinitionChanged += (_, __) => changed = true;

            // A null result means no errors. The verbatim string passes a literal backslash
            // escape, which the test expects to arrive as the single byte 0x0D.
            Assert.Null(apply("127.0.0.1", "IncrementVolume,57,CD,All", @"Power,3,P\x0D"));
            Assert.True(changed);

            driver.onInitialize();
            Assert.Equal("IncrementVolume", driver.Properties["Wildcard.UDPSend.1.Label"]);
            Assert.Equal("57", driver.Properties["Wildcard.UDPSend.1.Icon"]);
            Assert.Equal(true, driver.Properties["Wildcard.UDPSend.2.Shown"]);
            // Button 3 was given no text, so it is hidden.
            Assert.Equal(false, driver.Properties["Wildcard.UDPSend.3.Shown"]);

            driver.Actions["Wildcard.UDPSend.1"]();
            driver.Actions["Wildcard.UDPSend.2"]();

            // The payload is what follows the label and icon, so IncrementVolume,57,CD,All sends
            // CD,All.
            Assert.Equal(new byte[] { (byte)'C', (byte)'D', (byte)',', (byte)'A', (byte)'l', (byte)'l' }, receive());
            Assert.Equal(new byte[] { (byte)'P', 0x0D }, receive());
        }

        [Fact]
        public void AnEmptyHostIsAnIPAddressErrorAndKeepsTheLiveButtons()
        {
            Assert.Null(apply("127.0.0.1", "Live,1,L"));

            // An empty host yields a single error, on IPAddress, and the button from the earlier
            // good apply stays configured.
            var errors = apply("", "Other,2,O");

            Assert.Equal(new[] { "IPAddress" }, errors.Keys);
            driver.onInitialize();
            Assert.Equal("Live", driver.Properties["Wildcard.UDPSend.1.Label"]);
        }

        [Fact]
        public void AHostNameIsResolvedAtTheSend()
        {
            // localhost is not a literal IP address, so SOLNOTECUdp sets no default endpoint; the
            // test expects the driver to resolve the name when the button is pressed.
            Assert.Null(apply("localhost", "Name,1,by name"));

            driver.Actions["Wildcard.UDPSend.1"]();

            Assert.Equal("by name", System.Text.Encoding.ASCII.GetString(receive()));
        }

        [Fact]
        public void InterlockKeepsOneButtonActive()
        {
            var list = new CPLLCSDKDeviceListInterlock(driver, (SOLNOTECListButtonsDevice)driver.Device, "Modes", 3);
            Assert.Equal(string.Empty, list.Current);

            // Values go straight into nd with Modes.3 left undefined, so button 3 has no text and
            // stays hidden.
            driver.nd.set("Modes", new Dictionary<string, DriverEntityValue?> { ["Modes.1"] = new DriverEntityValue("Movie,1"), ["Modes.2"] = new DriverEntityValue("Music,2") });
            // Link comes first because handleInitialization and establishEvents do nothing while
            // the UI list does not exist.
            list.Link();
            list.RetrieveAttributes();
            list.handleInitialization();
            list.establishActions();
            list.establishEvents();
            int pressed = 0;
            list.onButtonPressed = n => pressed = n;

            list.setMode("Music");
            Assert.Equal("Music", list.Current);

            driver.Actions["Modes.1"]();
            Assert.Equal("Movie", list.Current);
            Assert.Equal(1, pressed);
            // Properties hold Active only after updateUI copies it in.
            list.updateUI();
            Assert.Equal(true, driver.Properties["Modes.1.Active"]);
            Assert.Equal(false, driver.Properties["Modes.2.Active"]);

            // A label that no button has leaves no button active.
            list.setMode("Radio");
            Assert.Equal(string.Empty, list.Current);
        }
    }
}
