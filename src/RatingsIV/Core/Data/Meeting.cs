/*
 * Describes a race meeting with its races and track. Setting FullName also sets Name, so Name can
 * only change through FullName.
 */
using System;
using System.Collections.Generic;

namespace RatingsIV.Core.Data
{
    public class Meeting
    {
        private string mFullName;
        public string FullName 
        {
            get
            {
                return mFullName; 
            }
            set
            {
                mFullName = value;
                // Name is the text before the first '(', trimmed. For example, "Flemington (VIC)"
                // gives "Flemington", and text with no '(' is copied as it is. Assigning null
                // throws here because IndexOf is called on it.
                var indexOfChar = mFullName.IndexOf('(');
                if (indexOfChar < 0)
                {
                    Name = mFullName;
                }
                else
                {
                    Name = mFullName.Substring(0, indexOfChar).Trim();
                }
            }
        }

        public string Name { get; private set; }

        public List<Race> Races { get; set; }
        public string Track { get; set; }

        public Meeting()
        {
            FullName = string.Empty;
            Races = new List<Race>();
            Track = string.Empty;
        }
    }
}
