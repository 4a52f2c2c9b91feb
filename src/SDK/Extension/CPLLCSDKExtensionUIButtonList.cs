/*
 * Keeps a button list's UI state in four parallel arrays with one slot per button, where slot n-1
 * belongs to button n. The device list fills Labels, Icons and Shown through setButton, copies
 * them into the owner's Properties, and subscribes to onPressed. press only forwards the number;
 * Active is left for a subclass such as the interlock to set.
 */
using SOLNOTEC.BaseClass;

using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The UI part of a button list: what each button (numbered from 1) shows, and its presses.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        public readonly ICPLLCOwner Owner;
        public readonly string coverType;
        public readonly int size;
        public readonly string item;

        public readonly string[] Labels;
        public readonly string[] Icons;
        public readonly bool[] Shown;
        public readonly bool[] Active;

        public Action<int> onPressed;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int size, string item, int number)
        {
            Owner = owner;
            this.coverType = coverType;
            this.size = size;
            this.item = item;

            Labels = new string[number];
            Icons = new string[number];
            Shown = new bool[number];
            Active = new bool[number];
        }

        public void setButton(int button, string label, string icon, bool shown)
        {
            Labels[button - 1] = label;
            Icons[button - 1] = icon;
            Shown[button - 1] = shown;
        }

        /// <summary>
        /// Virtual so that a subclass can update Active before the press is handed on.
        /// </summary>
        public virtual void press(int button)
        {
            onPressed?.Invoke(button);
        }
    }
}
