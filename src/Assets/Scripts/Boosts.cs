/*
 * Holds the tuning numbers of the boosts and a fixed list of 18 boost descriptions for display.
 * Each Boost pairs the key of its PlayerPrefs flag and image with a title and two texts, one for
 * the normal game and a shorter one for endless mode. GetBoosts hands the list out as is, in the
 * order it is written.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boosts : MonoBehaviour {

    /// <summary>
    /// Plain data with no behaviour. Every entry in the list gives all four strings, and in each
    /// one DisplayedName is the same text as InternalName.
    /// </summary>
    public class Boost {
        public string InternalName;
        /// <summary>
        /// This is the title shown for the boost. It is kept apart from InternalName, so changing a
        /// title leaves the stored flag's key alone.
        /// </summary>
        public string DisplayedName;
        /// <summary>
        /// This is the text for the normal game. DescriptionEndless takes its place in endless
        /// mode; for Downpayment, Lucky breaks, More money and Discount it says the boost has no
        /// effect there.
        /// </summary>
        public string Description;
        public string DescriptionEndless;
    }

    /// <summary>
    /// Unity serializes public fields, so numbers set on this component in the Inspector override
    /// these defaults. Each field is named after a boost. The Percent values are written as 20 or
    /// 50, not 0.2 or 0.5.
    /// </summary>
    public float LuckyBreaksPercent = 20;
    public float SlowerProjectilesPercent = 30;
    public float BoomPercent = 25;
    public float MoreHealthPercent = 50;
    public float MoreMoneyPercent = 50;
    /// <summary>
    /// DownpaymentAmount and MoreAmmoAmount are ints, unlike the float amounts and durations around
    /// them, so the Inspector takes only whole numbers for them.
    /// </summary>
    public int DownpaymentAmount = 200;
    public float DiscountPercent = 20;
    public float ShorterTerrorDuration = 2;
    public float ShorterParanoiaDuration = 2;
    /// <summary>
    /// Sick spawns is the only boost with both a Percent and an Amount field.
    /// </summary>
    public float SickSpawnsPercent = 30;
    public float SickSpawnsAmount = 1;
    public int MoreAmmoAmount = 1;
    public float FreeShotPercent = 20;
    public float DeflectPercent = 20;

    // The InternalName is the PlayerPrefs flag of the boost and names its image.
    private List<Boost> boosts = new List<Boost> {
        new Boost { InternalName = "More ammo", DisplayedName = "More ammo",
            Description = "More flames lie around the map for you to pick up.",
            DescriptionEndless = "More flames lie around the map." },
        new Boost { InternalName = "Free shot", DisplayedName = "Free shot",
            Description = "A shot of your lamp sometimes costs no flame.",
            DescriptionEndless = "Shots sometimes cost no flame." },
        new Boost { InternalName = "More health", DisplayedName = "More health",
            Description = "Defeated mobs drop hearts more often.",
            DescriptionEndless = "Mobs drop hearts more often." },
        new Boost { InternalName = "Deflect", DisplayedName = "Deflect",
            Description = "You sometimes evade an attack and take no harm.",
            DescriptionEndless = "You sometimes evade attacks." },
        new Boost { InternalName = "Slower depression", DisplayedName = "Slower depression",
            Description = "Depressions move more slowly.",
            DescriptionEndless = "Depressions move more slowly." },
        new Boost { InternalName = "Weaker depression", DisplayedName = "Weaker depression",
            Description = "Depressions do less harm when they catch you.",
            DescriptionEndless = "Depressions do less harm." },
        new Boost { InternalName = "Slower projectiles", DisplayedName = "Slower projectiles",
            Description = "The projectiles of Social Anxiety fly more slowly.",
            DescriptionEndless = "Social Anxiety's projectiles fly more slowly." },
        new Boost { InternalName = "Boom", DisplayedName = "Boom",
            Description = "A defeated mob sometimes sets off a beam that jumps to every mob in its region.",
            DescriptionEndless = "Defeated mobs sometimes set off a chain of beams." },
        new Boost { InternalName = "Slower anger", DisplayedName = "Slower anger",
            Description = "Angers move more slowly.",
            DescriptionEndless = "Angers move more slowly." },
        new Boost { InternalName = "Shorter terror", DisplayedName = "Shorter terror",
            Description = "The darkness of Terror lifts sooner.",
            DescriptionEndless = "Terror's darkness lifts sooner." },
        new Boost { InternalName = "Shorter paranoia", DisplayedName = "Shorter paranoia",
            Description = "Paranoia whispers for a shorter time.",
            DescriptionEndless = "Paranoia whispers for a shorter time." },
        new Boost { InternalName = "Downpayment", DisplayedName = "Downpayment",
            Description = "Get a sum of coins right away to spend in the shop.",
            DescriptionEndless = "Has no effect in endless mode." },
        new Boost { InternalName = "Lucky breaks", DisplayedName = "Lucky breaks",
            Description = "A level sometimes starts with full health and a full lamp.",
            DescriptionEndless = "Has no effect in endless mode." },
        new Boost { InternalName = "More money", DisplayedName = "More money",
            Description = "Defeated mobs drop coins more often.",
            DescriptionEndless = "Has no effect in endless mode." },
        new Boost { InternalName = "Discount", DisplayedName = "Discount",
            Description = "Everything in the shop costs less.",
            DescriptionEndless = "Has no effect in endless mode." },
        new Boost { InternalName = "Sick spawns", DisplayedName = "Sick spawns",
            Description = "Mobs coming out of a spawner sometimes start with less health. Angers are not affected.",
            DescriptionEndless = "Spawned mobs sometimes start with less health." },
        new Boost { InternalName = "Terror resistance", DisplayedName = "Terror resistance",
            Description = "You see farther through the darkness of Terror.",
            DescriptionEndless = "You see farther in Terror's darkness." },
        new Boost { InternalName = "Calm", DisplayedName = "Calm",
            Description = "An Anger's attack no longer makes you drop coins.",
            DescriptionEndless = "Anger's attacks no longer cost you score." }
    };

    /// <summary>
    /// Returns the list itself, not a copy. A caller that adds, removes or edits an entry changes
    /// what every later call on this component returns. No other member of the class touches the
    /// list after its initializer.
    /// </summary>
    public List<Boost> GetBoosts() {
        return boosts;
    }
}
