/*
 * Holds one race with its name, distance, prizemoney, class, date and runners.
 */
using System;
using System.Collections.Generic;

namespace RatingsIV.Core.Data
{
    public class Race
    {
        public string Name { get; set; }
        public List<Participant> Participants { get; set; }
        public double Distance {get; set;}
        /// <summary>
        /// Counts every entry in Participants, including runners with WasScratched set. It throws
        /// if Participants has been set to null.
        /// </summary>
        public int HorsesInField 
        { 
            get
            {
                return this.Participants.Count;
            }
        }
        public double Prizemoney {get; set;}
        public string Class {get; set;}
        public DateTime Date {get; set;}
        
        public Race()
        {
            Name = string.Empty;            
            Participants = new List<Participant>();
        }
    }
}
