// The store's part of the game, as the example does the engine's: the listing a store reports for every product id
// that AppStoreKit asks for in queryInventory (the store's lower-case ids), each with a price formatted as the store
// formats it and its currency code. Nothing is bought here: marking a purchase paid stays a test's own call.
using System.Collections.Generic;

namespace Example
{
    public static class Store
    {
        private static readonly string[][] PricedIds =
        {
            new[] { "1,99 €", "playground_greenisland_3", "playground_frozenlake_2", "playground_volcano_2" },
            new[] { "2,49 €", "playground_greenisland_4", "playground_frozenlake_3", "playground_volcano_3" },
            new[] { "2,99 €", "playground_frozenlake_4", "playground_volcano_4" },
            new[] { "9,99 €", "playground_allplayground" },
            new[] { "0,99 €", "character_dracula", "character_diver", "character_lulu", "character_george", "character_wizard",
                "character_hero", "character_ashley" },
            new[] { "0,49 €", "weapon_axe_0", "weapon_axe_1", "weapon_axe_2", "weapon_axe_3", "weapon_axe_4", "weapon_baseball",
                "weapon_rockettennis", "weapon_sword_1", "weapon_sword_2", "weapon_sword_3" },
        };

        public static GoogleSkuInfo[] Listing()
        {
            List<GoogleSkuInfo> listing = new List<GoogleSkuInfo>();
            foreach (string[] group in PricedIds)
            {
                for (int i = 1; i < group.Length; i++)
                {
                    listing.Add(new GoogleSkuInfo(group[i], group[0], "EUR"));
                }
            }
            return listing.ToArray();
        }
    }
}
