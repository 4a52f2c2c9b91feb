using Crestron.DeviceDrivers.EntityModel.Data;

using System.Collections.Generic;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// The configuration an extension offers: each item's step, prompt and current value.
    /// </summary>
    public class CPLLCSDKNamedData
    {
        public class Item
        {
            public string StepId;
            public string Id;
            public string Prompt;
            public DriverEntityValue? Value;
        }

        public readonly List<Item> Items = new List<Item>();

        public void define(string stepId, string id, string prompt, DriverEntityValue? value)
        {
            Items.Add(new Item { StepId = stepId, Id = id, Prompt = prompt, Value = value });
        }

        /// <summary>
        /// Records the values; an id that was never defined is added to stepId.
        /// </summary>
        public void set(string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            foreach (var value in values)
            {
                var item = find(value.Key);

                if (item == null)
                    define(stepId, value.Key, value.Key, value.Value);
                else
                    item.Value = value.Value;
            }
        }

        public string getString(string id)
        {
            return find(id)?.Value?.ToString();
        }

        /// <summary>
        /// A text that is not a whole number reads as 0.
        /// </summary>
        public long getLong(string id)
        {
            var value = find(id)?.Value;

            if (value?.Number != null)
                return value.Value.Number.Value;

            long.TryParse(value?.Text, out long number);
            return number;
        }

        private Item find(string id)
        {
            return Items.Find(item => item.Id == id);
        }
    }
}
