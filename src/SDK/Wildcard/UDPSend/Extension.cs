/*
 * Shows a configurable list of buttons and, when one is pressed, sends that button's text payload
 * as a UDP datagram to the configured host and port. A press builds the payload from the button's
 * values, expands \xNN escapes and queues it. The queue's dequeue callback, handleSend, turns the
 * payload into bytes and sends it through the current UDP client. ApplyConfigurationItems checks
 * the host settings, builds a new UDP client only when host or port change, and then rebuilds the
 * button actions, events and UI. The udpClient field is shared by the configuration path and the
 * sending path, so each reads it into a local before use.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.Support;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

//  WILDCARD.UDPSEND: HOST DRIVER FOR LIST UDP SEND BUTTON.
//
//  Function:
//  Repeating driver implementing the SOLNOTEC SDK that provides a list of buttons to
//  build a UI and displays to Crestron UI panels as defined in the project design.
//  The buttons send their respective string payload to the host/port defined in
//  configuration.
//
//  Payloads are queued and sent asynchronously via SOLNOTECUdp.
//
//  Payload data may optionally use the escaped hex format \xNN to represent bytes.

namespace SOLNOTEC.SDK.Wildcard.UDPSend
{
    public class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// hostName, hostPort and hostIsAddress describe the destination last accepted by
        /// updateHostConfiguration. hostKey is their "host:port" form, used to skip rebuilding the
        /// client when nothing changed.
        /// </summary>
        private string hostName = string.Empty;
        private string hostKey = string.Empty;

        private CPLLCSDKDeviceButtonList buttonList;
        private SOLNOTECUdp udpClient;
        private PCQueue<string> sendQueue;
        private int hostPort;
        private bool hostIsAddress;

        /// <summary>
        /// AddDevice and ConfigureSDK are static because they run inside the base constructor call,
        /// where instance members cannot be used. Any exception is reported through onException
        /// rather than thrown. A failure part-way leaves later fields null, which Dispose allows
        /// for with its null checks.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
            : base(args, resources, AddDevice(), ConfigureSDK(), CPLLCSDKExtension.MyName)
        {
            try
            {
                onConsole?.Invoke($"{MyName}.Extension() isTesting = {isTesting}");

                sendQueue = new PCQueue<string>(MyName, ThreadPriority.Normal, 100)
                {
                    onDequeued = handleSend,
                    onException = onException
                };

                buttonList = new CPLLCSDKDeviceButtonList(this, Device, "Wildcard.UDPSend", 10)
                {
                    onConsole = toConsole,
                    onException = onException,
                    Parameters = new string[] { "ParmOne", "ParmTwo", "ParmThree" },
                    Example = "IncrementVolume,57,CD,All",
                    onButtonPressed = handleButtonPressed
                };

                buttonList.establishAttributes(ApplyConfigurationItems);
                buttonList.establishProperties();
                buttonList.Link();
            }
            catch (Exception e)
            {
                onException($"{MyName}.Extension()", e);
            }
        }

        /// <summary>
        /// Tears down the send queue first, then the UDP client that handleSend uses, then the
        /// button list, and finally the base extension.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"{MyName}.Dispose()");

            sendQueue?.Dispose();
            udpClient?.Dispose();
            buttonList?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Only affects the client that exists now; a client built later by updateHostConfiguration
        /// takes its console output from isTesting instead.
        /// </summary>
        public override void debuggingChanged(bool on)
        {
            onConsole?.Invoke($"{MyName}.debuggingChanged() on = {on}");

            var udp = udpClient;
            if (udp != null)
                udp.onConsole = on ? toConsole : null;
        }

        private static SOLNOTECListButtonsDevice AddDevice()
        {
            return new SOLNOTECListButtonsDevice()
            {
                Name = CPLLCSDKExtension.MyName,
                URL = "http://drivers.example/drivers/",
            };
        }

        /// <summary>
        /// Builds the fixed settings handed to the base constructor: extension mode with no device
        /// role or saved state, the host and port used before configuration, and which
        /// configuration prompts and optional defaults are offered.
        /// </summary>
        private static CPLLCSDKDeviceSettings ConfigureSDK()
        {
            var settings = new CPLLCSDKDeviceSettings();

            settings.isExtension = true;
            settings.licenseKey = "SOLNOTEC.SDK.Wildcard";
            settings.licenseBundle = "LICENSE_BUNDLE_PLACEHOLDER";

            settings.isDevice = false;
            settings.useSaveState = false;

            settings.isTcp = true;
            settings.defHost = "192.168.1.17";
            settings.defPort = 9000;

            // configuration prompts

            settings.coverType = "borders";
            settings.uiTitle = "UDP Extension";
            settings.iconClose = "pkte-close-24.svg";

            settings.promptScreen = true;
            settings.promptClick = false;
            settings.promptFields = false;
            settings.promptPin = true;

            settings.promptAuto = false;
            settings.promptFeedback = false;
            settings.promptTileOnly = false;
            settings.promptPolling = false;

            settings.promptIcons = true;

            // optional defaults

            settings.defClick = false;
            settings.defFeedback = false;
            settings.defHome = false;
            settings.defRoom = true;
            settings.defTileOnly = false;

            return settings;
        }

        /// <summary>
        /// The first two of the button's values are dropped and the rest are rejoined with commas,
        /// so values {"a","b","c","d"} give the payload "c,d". Fewer than three values give an
        /// empty payload, which is still queued. A refused enqueue only logs that the press was
        /// dropped.
        /// </summary>
        private void handleButtonPressed(int button)
        {
            onConsole?.Invoke($"{MyName}.handleButtonPressed() button = {button}");

            var values = buttonList.getValues(button);
            string payload = values.Length > 2 ? string.Join(",", values, 2, values.Length - 2) : string.Empty;

            if (!sendQueue.TryEnqueue(SOLNOTECCopy.ToBinaryString(payload)))
                onConsole?.Invoke($"{MyName}.handleButtonPressed() failed to queue button {button} for transmission");
        }

        /// <summary>
        /// Reads udpClient once into a local, so a client swapped in by updateHostConfiguration
        /// during the call cannot turn null between the check and the send. A literal IP address
        /// needs no lookup and uses the one-argument Send. A host name is looked up again on every
        /// send, and the datagram is dropped with a log line when no IPv4 address is found.
        /// </summary>
        private void handleSend(string payload)
        {
            onConsole?.Invoke($"{MyName}.handleSend() sending UDP bytes " + SOLNOTECDump.Hex(string.Empty, payload));

            var udp = udpClient;
            if (udp == null)
            {
                onConsole?.Invoke($"{MyName}.handleSend() wildcardUdpSend is null");
                return;
            }

            // Each char keeps its low byte, so the escape-expanded string becomes the raw datagram
            // bytes.
            byte[] data = SOLNOTECCopy.StringToBytes(payload);

            if (hostIsAddress)
            {
                udp.Send(data);
            }
            else
            {
                var endpoint = ResolveEndpoint(hostName, hostPort);
                if (endpoint == null)
                {
                    onConsole?.Invoke($"{MyName}.handleSend() hostname {hostName} did not resolve");
                }
                else
                {
                    udp.Send(data, endpoint);
                }
            }
        }
        /// <summary>
        /// Returns an endpoint on the first IPv4 address the lookup gives for host, skipping IPv6
        /// ones. When none is IPv4 or the lookup throws, it logs and returns null, which handleSend
        /// treats as unresolved.
        /// </summary>
        private IPEndPoint ResolveEndpoint(string host, int port)
        {
            onConsole?.Invoke($"{MyName}.resolveEndpoint() resolving {host}");

            try
            {
                foreach (IPAddress candidate in Dns.GetHostAddresses(host))
                {
                    if (candidate.AddressFamily == AddressFamily.InterNetwork)
                        return new IPEndPoint(candidate, port);
                }
            }
            catch (Exception e)
            {
                onConsole?.Invoke($"{MyName}.resolveEndpoint() resolving {host}: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Called by the configuration controller for each step; the version step is answered with
        /// null at once. Otherwise the base class applies the values and the host may be checked
        /// again. The button actions, events and UI are rebuilt, and the definition re-raised, only
        /// while eDict stays empty, checked both before and after the host update.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole?.Invoke($"{MyName}.ApplyConfigurationItems() action = {action}, stepId = {stepId}");

                if (stepId == CPLLCSDKExtension.VersionID)
                    return null;

                base.ApplyConfigurationItems(action, stepId, values);

                // && binds tighter than ||, so Validate always counts as a change, while Edit
                // counts only for the IPAddress step.
                bool configurationChanged = action == DataDrivenConfigurationController.ApplyConfigurationAction.Validate ||
                                            action == DataDrivenConfigurationController.ApplyConfigurationAction.Edit && stepId == "IPAddress";

                // updateHostConfiguration runs only when eDict is still empty, so earlier problems
                // skip the socket rebuild.
                if (eDict.Count == 0 && configurationChanged && !updateHostConfiguration())
                    invalidIPAddress();

                if (eDict.Count == 0)
                {
                    buttonList.RetrieveAttributes();
                    buttonList.establishActions();
                    buttonList.establishEvents();
                    buttonList.handleInitialization();

                    RaiseDefinitionChangedEvent();
                    onEnd();

                    onConsole?.Invoke($"{MyName}.ApplyConfigurationItems() attributes, only when valid or applied");
                }
            }
            catch (Exception e)
            {
                onException($"{MyName}.applyConfigurationItems()", e);
            }

            // Exceptions above are reported, not thrown, so this return is reached on every path.
            return handleApplyConfigurationItemsReturn();
        }

        private bool updateHostConfiguration()
        {
            onConsole?.Invoke($"{MyName}.updateHostConfiguration()");

            // Trimmed so that surrounding spaces neither fail IPAddress.TryParse nor make an
            // unchanged host look new.
            string host = (nd.getString("IPAddress") ?? string.Empty).Trim();
            long port = nd.getLong("Port");
            string key = $"{host}:{port}";

            if (string.IsNullOrEmpty(host) || port < 1 || port > IPEndPoint.MaxPort)
                return false;

            if (key == hostKey)
                return true;

            // The new client is fully built before the fields change, so handleSend sees either
            // the old client or the new one; the replaced client is disposed after the swap.
            var next = new SOLNOTECUdp(host, (int)port, false, false, true, true)
            {
                onConsole = isTesting ? toConsole : null,
                onException = onException
            };

            hostName = host;
            hostPort = (int)port;
            // A host that parses as an IP address is sent to directly; anything else is treated as
            // a name and resolved at send time.
            hostIsAddress = IPAddress.TryParse(host, out _);

            hostKey = key;
            var replaced = udpClient;
            udpClient = next;
            replaced?.Dispose();

            return true;
        }

        /// <summary>
        /// Both UI refresh hooks only forward to the button list.
        /// </summary>
        public override void onInitialize()
        {
            onConsole?.Invoke($"{MyName}.onInitialize()");

            buttonList.updateUIInitialize();
        }

        public override void onUpdate()
        {
            onConsole?.Invoke($"{MyName}.onUpdate()");

            buttonList.updateUI();
        }
    }
}
