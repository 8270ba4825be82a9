/*
 * Event payloads that carry an int or a string; the int payload can reuse one shared instance.
 */
using UnityEngine;
namespace TalviNix
{
    public class IntEventData : IEventData
    {
        static IntEventData s_evData;
        public int value;
        public IntEventData ( int value) 
        {
            this.value = value;
        }
        /// <summary>
        /// Every call returns the same shared object with its value overwritten, so any payload
        /// returned earlier changes too.
        /// </summary>
        public static IntEventData Create (int value) 
        {
            if (s_evData == null)
            {
                s_evData = new IntEventData (value);
            }
            else 
            {
                s_evData.value = value;
            }
            return s_evData;
        }
    }
    public class StringEventData : IEventData {
        public string value;
        public StringEventData (string text) { 
            this.value = text;
        }
    }
}
