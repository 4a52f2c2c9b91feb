namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// The device that a button list extension presents to the host.
    /// </summary>
    public class SOLNOTECListButtonsDevice
    {
        public string Name { get; set; }
        public string URL { get; set; }
        public string coverType { get; set; }
    }
}
