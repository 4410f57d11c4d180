/*
 * Extends the Xamarin.Forms map with three pin lists, each created empty in the constructor so
 * callers can add to them without null checks, and an event raised through OnInfoClick.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DravoDor.Controls
{
    public class CustomMap : Map
    {
        public List<CustomPin> CustomPins { get; set; }
        
        public List<CustomPin> LinkPrivilegePins { get; set; }

        public List<CustomPin> MyLocationPin { get; set; }

        public CustomMap()
	{
            CustomPins = new List<CustomPin>();

            LinkPrivilegePins = new List<CustomPin>();

            MyLocationPin = new List<CustomPin>();
        }

        public virtual void OnInfoClick()
        {
            // Raised only when something has subscribed to OnInfoClicked.
            OnInfoClicked?.Invoke(this,new EventArgs());
        }
    
        /// <summary>
        /// Raised with empty EventArgs, with the map as sender.
        /// </summary>
        public event EventHandler OnInfoClicked;
    }

}
