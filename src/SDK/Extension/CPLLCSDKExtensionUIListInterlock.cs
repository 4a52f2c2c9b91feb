using SOLNOTEC.BaseClass;

using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list in which at most one button is active: the one pressed or set by label.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int size, string item, int number) :
            base(owner, coverType, size, item, number)
        {
        }

        /// <summary>
        /// The label of the active button; empty when none is active.
        /// </summary>
        public string Current
        {
            get
            {
                int index = Array.IndexOf(Active, true);
                return index < 0 ? string.Empty : Labels[index];
            }
        }

        public void setMode(string mode)
        {
            activate(Array.IndexOf(Labels, mode));
        }

        public override void press(int button)
        {
            activate(button - 1);
            base.press(button);
        }

        private void activate(int index)
        {
            for (int i = 0; i < Active.Length; i++)
                Active[i] = i == index;
        }
    }
}
