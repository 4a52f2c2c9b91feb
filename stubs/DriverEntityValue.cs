// Stand-in for Crestron's driver SDK (provided by the Crestron host, not served by any registry):
// one configured value, either text or a number.

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public struct DriverEntityValue
    {
        public DriverEntityValue(string text)
        {
            Text = text;
            Number = null;
        }

        public DriverEntityValue(long number)
        {
            Text = null;
            Number = number;
        }

        public string Text { get; }
        public long? Number { get; }

        public override string ToString()
        {
            return Text ?? Number?.ToString();
        }
    }
}
