using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltenia.Util
{
    /// <summary>
    /// Sorts phones into a first or second hardware generation by exact model-name match. A name on
    /// neither list makes both methods return false.
    /// </summary>
    public class DeviceGeneration
    {
        //
        // Checks if the player's device generation is second gen.
        //
        public bool IsSecondGen(string deviceName)
        {
            // Matching is exact and case-sensitive, so spelling variants of one model are each
            // listed separately. A repeated entry changes nothing.
            var s1list = new List<string>();

            s1list.Add("SAMSUNG SGH-i677");
            s1list.Add("SAMSUNG SGH-i937");
            s1list.Add("HTC Ultimate");
            s1list.Add("SAMSUNG GT-I8350");
            s1list.Add("HTC Titan X310e");
            s1list.Add("NOKIA Lumia 800");
            s1list.Add("ZTE Spirit");
            s1list.Add("FujitsuTos IS12T");
            s1list.Add("HTC Mazaa");
            s1list.Add("Acer M310");
            s1list.Add("HTC Radar C110e");
            s1list.Add("HTC Radar 4G");
            s1list.Add("HTC Eternity X310e");
            s1list.Add("HTC PI39100");
            s1list.Add("NOKIA 710");
            s1list.Add("NOKIA Lumia 900");
            s1list.Add("NOKIA Nokia 800");
            s1list.Add("NOKIA 800");
            s1list.Add("NOKIA Lumia 710");
            s1list.Add("Nokia 800C");
            s1list.Add("Nokia Lumia 710");
            s1list.Add("Nokia Lumia 900");
            s1list.Add("Nokia Lumia 800");
            s1list.Add("ZTE Windows Phone - Internet 7");
            s1list.Add("ZTE Tania");
            s1list.Add("HTC Mazaa");
            s1list.Add("HTC Omega");
            s1list.Add("Acer Allegro");
            s1list.Add("Samsung Omnia W");

            // A null or unlisted name returns false.
            return s1list.Contains(deviceName);
        }

        //
        // Checks if the player's device generation is first gen.
        //
        public bool IsFirstGen(string deviceName)
        {
            // The list is rebuilt on every call.
            var s1list = new List<string>();

            s1list.Add("HTC Mondrian");
            s1list.Add("HTC Mozart");
            s1list.Add("HTC T7575");
            s1list.Add("SAMSUNG OMNIA7");
            s1list.Add("HTC Spark");
            s1list.Add("HTC Touch-IT HD7");
            s1list.Add("HTC 7 Trophy T8686");
            s1list.Add("HTC SGH-i917");
            s1list.Add("HTC HD7 T9292");
            s1list.Add("HTC 7 Mozart T8698");
            s1list.Add("HTC 7 Trophy");
            s1list.Add("DELL Venue Pro");
            s1list.Add("SAMSUNG SGH-i917R");
            s1list.Add("LG-C900B");
            s1list.Add("HTC 7 Mozart");
            s1list.Add("HTC HD7");
            s1list.Add("HTC T9295");
            s1list.Add("SAMSUNG GT-I8700");
            s1list.Add("HTC T8697");
            s1list.Add("HTC HD2");
            s1list.Add("LG-C900k");
            s1list.Add("HTC T8788");
            s1list.Add("HTC Schubert");
            s1list.Add("LG-E900");
            s1list.Add("HTC 7 Pro T7576");
            // The trailing period is part of the text that must match.
            s1list.Add("SAMSUNG SGH-i917.");
            s1list.Add("SAMSUNG SGH-i917");
            s1list.Add("LG-C900");
            s1list.Add("HTC mwp6985");
            s1list.Add("HTC HD2 T8585");
            s1list.Add("LG-E900h");
            s1list.Add("HTC USCCHTC-PC93100");
            s1list.Add("HTC T9296");
            s1list.Add("HTC T9292");
            s1list.Add("HTC Mozart T8698");
            s1list.Add("HTC Omega C110e");
            s1list.Add("LG E900");
            s1list.Add("ZTE Mimosa");
            s1list.Add("HTC Gold");
            s1list.Add("HTC Leo HD2");
            s1list.Add("Qualcomm MSM7x27A");
            s1list.Add("SAMSUNG GT-I8703");
            s1list.Add("LG-E906");
            s1list.Add("SAMSUNG GT-S7530");
            s1list.Add("HTC PC40100");
            s1list.Add("lg lg e-900");
            s1list.Add("LG C-900");

            return s1list.Contains(deviceName);
        }
    }
}
