/*
 * Gives each distinct string identifier a sequential integer from 1, keeping two dictionaries in
 * step so either form can be looked up; repeated strings reuse their number, unknown integers
 * throw.
 */
using System;
using System.Collections.Generic;

namespace WeldeRia.MK.ECommerce.Allegro
{
    public class IdentifiersMap
    {
        private readonly Dictionary<string, int> stringMap;
        private readonly Dictionary<int, string> intMap;

        /// <summary>
        /// Next number to issue; 0 is never issued.
        /// </summary>
        private int autoIncrement = 1;

        public IdentifiersMap()
        {
            this.stringMap = new Dictionary<string, int>();
            this.intMap = new Dictionary<int, string>();
        }

        public int Map(string id)
        {
            if (this.stringMap.ContainsKey(id)) {
                return this.stringMap[id];
            }

            this.stringMap.Add(id, this.autoIncrement);
            this.intMap.Add(this.autoIncrement, id);

            this.autoIncrement++;

            // First call stores 1, bumps the counter to 2, and returns 1.
            return this.autoIncrement - 1;
        }

        public string Map(int id)
        {
            if (this.intMap.ContainsKey(id)) {
                return this.intMap[id];
            }

            throw new System.Exception("Identifier not found");
        }
    }
}
