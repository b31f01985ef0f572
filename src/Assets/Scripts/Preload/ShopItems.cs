/*
 * A fixed catalogue of 17 shop entries that GetItems hands out as is. There are 12 upgrade rows
 * (five Reinforced glass tiers, Piercing light, three Shield tiers, two Phase ring tiers and
 * Portal charm), followed by five consumables.
 */
using System.Collections.Generic;
using UnityEngine;

// The shop's catalogue. Tiers of an upgrade share the Name of their toggle in the shop and are listed
// in the order they are bought; "Bought " + InternalName is the PlayerPrefs flag of an upgrade.
// A consumable's Name is what "Equipped consumable" holds.
public class ShopItems : MonoBehaviour
{
    /// <summary>
    /// Plain data. Consumable is left out of every upgrade row, so it keeps the bool default of
    /// false there.
    /// </summary>
    public class ShopItem
    {
        public string Name;
        /// <summary>
        /// Equals Name for single-tier upgrades and for consumables. Tiers append a number: for
        /// example, Name "Shield" has InternalName "Shield 2", whose flag is "Bought Shield 2".
        /// </summary>
        public string InternalName;
        /// <summary>
        /// Level limits, such as level 6 and level 16 for the Phase ring, appear only in this text;
        /// ShopItem has no field for them.
        /// </summary>
        public string Description;
        /// <summary>
        /// Tier prices rise along each toggle: Reinforced glass goes from 100 to 500 in steps of
        /// 100, Shield costs 300, 600 and 900, and Phase ring costs 1000 and then 2000.
        /// </summary>
        public int Price;
        public bool Consumable;
    }

    /// <summary>
    /// With no access modifier the field is private, so GetItems is the only way to reach it from
    /// outside the class.
    /// </summary>
    List<ShopItem> items = new List<ShopItem>
    {
        new ShopItem { Name = "Reinforced glass", InternalName = "Reinforced glass 1", Price = 100,
            Description = "Your lamp holds 6 flames instead of 5." },
        new ShopItem { Name = "Reinforced glass", InternalName = "Reinforced glass 2", Price = 200,
            Description = "Your lamp holds 7 flames." },
        new ShopItem { Name = "Reinforced glass", InternalName = "Reinforced glass 3", Price = 300,
            Description = "Your lamp holds 8 flames." },
        new ShopItem { Name = "Reinforced glass", InternalName = "Reinforced glass 4", Price = 400,
            Description = "Your lamp holds 9 flames." },
        new ShopItem { Name = "Reinforced glass", InternalName = "Reinforced glass 5", Price = 500,
            Description = "Your lamp holds 10 flames." },
        new ShopItem { Name = "Piercing light", InternalName = "Piercing light", Price = 800,
            Description = "Your beam goes through every mob in its way." },
        new ShopItem { Name = "Shield", InternalName = "Shield 1", Price = 300,
            Description = "A shield takes the first hit while you have 6 hearts. Healing brings it back." },
        new ShopItem { Name = "Shield", InternalName = "Shield 2", Price = 600,
            Description = "A second shield takes a hit while you have 4 hearts." },
        new ShopItem { Name = "Shield", InternalName = "Shield 3", Price = 900,
            Description = "A third shield takes a hit while you have 2 hearts." },
        new ShopItem { Name = "Phase ring", InternalName = "Phase ring 1", Price = 1000,
            Description = "A ring of phasing. It can be bought from level 6." },
        new ShopItem { Name = "Phase ring", InternalName = "Phase ring 2", Price = 2000,
            Description = "A stronger ring of phasing. It can be bought from level 16." },
        new ShopItem { Name = "Portal charm", InternalName = "Portal charm", Price = 1500,
            Description = "A charm bound to the portals." },
        new ShopItem { Name = "Small tonic", InternalName = "Small tonic", Price = 50, Consumable = true,
            Description = "Restores two hearts." },
        new ShopItem { Name = "Large tonic", InternalName = "Large tonic", Price = 150, Consumable = true,
            Description = "Restores all your hearts and shields." },
        new ShopItem { Name = "Stopwatch", InternalName = "Stopwatch", Price = 100, Consumable = true,
            Description = "Freezes every mob, spawner and projectile for 5 seconds." },
        new ShopItem { Name = "Firestorm", InternalName = "Firestorm", Price = 200, Consumable = true,
            Description = "Every mob on the map explodes." },
        new ShopItem { Name = "Revival scroll", InternalName = "Revival scroll", Price = 300, Consumable = true,
            Description = "When you fall, get up again with full health." }
    };

    /// <summary>
    /// Returns the list itself, not a copy, so a change made by one caller is seen by every later
    /// caller on this component.
    /// </summary>
    public List<ShopItem> GetItems()
    {
        return items;
    }
}
