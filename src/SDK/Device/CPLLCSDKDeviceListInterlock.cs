/*
 * Makes a button-list device build an interlock list through the overridden newList factory, then
 * exposes that list's Current value and setMode through casts that do nothing when the list is
 * another type.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) :
            base(owner, device, item, number)
        {

        }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            // Logs the number first, then name and item, e.g. "#10 name List[item]".
            onConsole?.Invoke(string.Format(@"#{2} {0} List[{1}]", base.name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(Owner, Device.coverType, 100, item, number);
        }

        /// <summary>
        /// Returns an empty string, never null, if the list is missing or is not an interlock list.
        /// </summary>
        public string Current { get { return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty; } }

        public void setMode(string mode)
        {
            onConsole?.Invoke(@"Set " + name + @" to [" + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
