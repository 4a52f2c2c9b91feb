namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// What a driver tells the SDK about itself. isTcp, defHost and defPort give the initial
    /// IPAddress and Port; coverType reaches the device and its UI list.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        public bool isExtension;
        public string licenseKey;
        public string licenseBundle;

        public bool isDevice;
        public bool useSaveState;

        public bool isTcp;
        public string defHost;
        public int defPort;

        public string coverType;
        public string uiTitle;
        public string iconClose;

        public bool promptScreen;
        public bool promptClick;
        public bool promptFields;
        public bool promptPin;
        public bool promptAuto;
        public bool promptFeedback;
        public bool promptTileOnly;
        public bool promptPolling;
        public bool promptIcons;

        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
    }
}
