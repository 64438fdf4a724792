/*
 * Two separate lookups, each building a fresh List of model strings and answering with
 * List.Contains, so the class keeps no state and the methods can be called in any order or alone.
 * No string appears on both lists, so a listed name makes exactly one of the two methods return
 * true.
 */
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
            var secondGenDevices = new List<string>();

            // Entries are whole model strings, so a shorter name does not match a longer entry;
            // for example "HTC Radar" matches neither "HTC Radar C110e" nor "HTC Radar 4G".
            secondGenDevices.Add("SAMSUNG SGH-i677");
            secondGenDevices.Add("SAMSUNG SGH-i937");
            secondGenDevices.Add("HTC Ultimate");
            secondGenDevices.Add("SAMSUNG GT-I8350");
            secondGenDevices.Add("HTC Titan X310e");
            secondGenDevices.Add("NOKIA Lumia 800");
            secondGenDevices.Add("ZTE Spirit");
            secondGenDevices.Add("FujitsuTos IS12T");
            secondGenDevices.Add("HTC Mazaa");
            secondGenDevices.Add("Acer M310");
            secondGenDevices.Add("HTC Radar C110e");
            secondGenDevices.Add("HTC Radar 4G");
            secondGenDevices.Add("HTC Eternity X310e");
            secondGenDevices.Add("HTC PI39100");
            secondGenDevices.Add("NOKIA 710");
            secondGenDevices.Add("NOKIA Lumia 900");
            // These Nokia spellings differ only in case or wording, and each is needed: "nokia
            // lumia 800" in lower case matches none of them and returns false.
            secondGenDevices.Add("NOKIA Nokia 800");
            secondGenDevices.Add("NOKIA 800");
            secondGenDevices.Add("NOKIA Lumia 710");
            secondGenDevices.Add("Nokia 800C");
            secondGenDevices.Add("Nokia Lumia 710");
            secondGenDevices.Add("Nokia Lumia 900");
            secondGenDevices.Add("Nokia Lumia 800");
            secondGenDevices.Add("ZTE Windows Phone - Internet 7");
            secondGenDevices.Add("ZTE Tania");
            secondGenDevices.Add("HTC Mazaa");
            // The bare "HTC Omega" counts as second generation, while "HTC Omega C110e" is only on
            // the first-generation list, so the exact match alone decides between the two.
            secondGenDevices.Add("HTC Omega");
            secondGenDevices.Add("Acer Allegro");
            secondGenDevices.Add("Samsung Omnia W");

            // A null or unlisted name returns false.
            return secondGenDevices.Contains(deviceName);
        }

        //
        // Checks if the player's device generation is first gen.
        //
        public bool IsFirstGen(string deviceName)
        {
            // The list is rebuilt on every call.
            var firstGenDevices = new List<string>();

            // Contains compares with ordinary string equality, so a deviceName with a leading or
            // trailing space, such as "HTC Mozart ", misses every entry and returns false.
            firstGenDevices.Add("HTC Mondrian");
            firstGenDevices.Add("HTC Mozart");
            firstGenDevices.Add("HTC T7575");
            firstGenDevices.Add("SAMSUNG OMNIA7");
            firstGenDevices.Add("HTC Spark");
            firstGenDevices.Add("HTC Touch-IT HD7");
            firstGenDevices.Add("HTC 7 Trophy T8686");
            firstGenDevices.Add("HTC SGH-i917");
            firstGenDevices.Add("HTC HD7 T9292");
            firstGenDevices.Add("HTC 7 Mozart T8698");
            firstGenDevices.Add("HTC 7 Trophy");
            firstGenDevices.Add("DELL Venue Pro");
            firstGenDevices.Add("SAMSUNG SGH-i917R");
            // The LG model names come in several forms (LG-C900, LG-C900B, LG-C900k, LG C-900),
            // each matched only as written; "LG-C900K" with a capital K matches none of them.
            firstGenDevices.Add("LG-C900B");
            firstGenDevices.Add("HTC 7 Mozart");
            firstGenDevices.Add("HTC HD7");
            firstGenDevices.Add("HTC T9295");
            firstGenDevices.Add("SAMSUNG GT-I8700");
            firstGenDevices.Add("HTC T8697");
            firstGenDevices.Add("HTC HD2");
            firstGenDevices.Add("LG-C900k");
            firstGenDevices.Add("HTC T8788");
            firstGenDevices.Add("HTC Schubert");
            firstGenDevices.Add("LG-E900");
            firstGenDevices.Add("HTC 7 Pro T7576");
            // The trailing period is part of the text that must match.
            firstGenDevices.Add("SAMSUNG SGH-i917.");
            firstGenDevices.Add("SAMSUNG SGH-i917");
            firstGenDevices.Add("LG-C900");
            firstGenDevices.Add("HTC mwp6985");
            firstGenDevices.Add("HTC HD2 T8585");
            firstGenDevices.Add("LG-E900h");
            firstGenDevices.Add("HTC USCCHTC-PC93100");
            firstGenDevices.Add("HTC T9296");
            firstGenDevices.Add("HTC T9292");
            firstGenDevices.Add("HTC Mozart T8698");
            firstGenDevices.Add("HTC Omega C110e");
            firstGenDevices.Add("LG E900");
            firstGenDevices.Add("ZTE Mimosa");
            firstGenDevices.Add("HTC Gold");
            firstGenDevices.Add("HTC Leo HD2");
            firstGenDevices.Add("Qualcomm MSM7x27A");
            firstGenDevices.Add("SAMSUNG GT-I8703");
            firstGenDevices.Add("LG-E906");
            firstGenDevices.Add("SAMSUNG GT-S7530");
            firstGenDevices.Add("HTC PC40100");
            firstGenDevices.Add("lg lg e-900");
            firstGenDevices.Add("LG C-900");

            // Each call allocates the list and adds every entry before one linear search, so the
            // cost grows with the list on every call rather than only once.
            return firstGenDevices.Contains(deviceName);
        }
    }
}
