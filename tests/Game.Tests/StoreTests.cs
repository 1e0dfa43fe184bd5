/*
 * Checks buying and choosing items through the customization screen opened from the pause panel,
 * and through the main menu's paid playground page. A test store set up with GoogleIABTestStore
 * decides what is paid, and the StoreListing option of WorldOptions decides whether the store
 * lists products at all. Results are read back from PlayerPrefs keys, from the figures in the
 * customization views and from the characters on the board. The helpers find children by path,
 * press buttons with a short wait after each, and start a level from the splash; Child asserts
 * that a path exists, so a missing object fails with its path in the message.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Example;
using Prime31;
using UI;
using UI.CharacterCustomization;
using UI.MainMenu;
using UI.Result;
using Units.Characters;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The test store is set up before each start, because the splash starts the store.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Two starts in one test: the first with no listing, the second with the example's listing
        /// but nothing paid. Neither unlocks Dracula or changes the chosen character.
        /// </summary>
        [Fact]
        public void UnpaidPurchaseIsRefusedAndUnlocksNothing()
        {
            // A store that lists no products: purchases are not available.
            GoogleIABTestStore.Clear();
            // StartFromSplash(false) turns the store listing off.
            Customization customization = OpenFromPause(StartFromSplash(false));
            Assert.True(Press(customization, "ItemsPicker/Content/Item_Dracula/BuyButton"));
            Assert.StartsWith("Purchases not available.", Message(customization));
            Assert.True(Press(customization, "CloseButton"));

            // The example's store lists it, not paid: the store refuses.
            customization = OpenFromPause(StartFromSplash());
            // The buy button shows the listed price.
            Assert.Equal("0,99 €", Child(customization, "ItemsPicker/Content/Item_Dracula/BuyButton/Price").GetComponent<Text>().text);
            Assert.True(Press(customization, "ItemsPicker/Content/Item_Dracula/BuyButton"));
            Assert.Equal("Unable to purchase product at this time.", Message(customization));
            Assert.Equal(0, PlayerPrefs.GetInt("IN_APP_PRODUCT_Character_Dracula"));
            // Press returns false here, because the locked item's use button takes no press.
            Assert.False(Press(customization, "ItemsPicker/Content/Item_Dracula/UseButton"));
            Assert.Equal("Knight", Figure(customization, 0).name);
            // ACTUAL_CHARACTER_0 keeps the default Knight for player 0.
            Assert.Equal("Knight", PlayerPrefs.GetString("ACTUAL_CHARACTER_0"));
            Assert.True(Press(customization, "CloseButton"));
        }

        [Fact]
        public void PaidPurchaseUnlocksItsProductAndTheBoardTakesItOnClosing()
        {
            GoogleIABTestStore.Clear();
            // Only character_dracula is marked paid, so buying it succeeds.
            GoogleIABTestStore.SetPaid("character_dracula");
            GameController controller = StartFromSplash();
            Customization customization = OpenFromPause(controller);
            Assert.True(Press(customization, "ItemsPicker/Content/Item_Dracula/BuyButton"));
            Assert.Equal(1, PlayerPrefs.GetInt("IN_APP_PRODUCT_Character_Dracula"));
            // After the purchase the buy button hides and the use button accepts presses.
            Assert.False(Child(customization, "ItemsPicker/Content/Item_Dracula/BuyButton").activeSelf);
            Assert.True(Child(customization, "ItemsPicker/Content/Item_Dracula/UseButton").GetComponent<Button>().interactable);
            // Bought, it is put on the selected view at once and saved.
            Assert.Equal("Dracula", Figure(customization, 0).name);
            // Player 1's view keeps Knight, because view 0 was the selected one.
            Assert.Equal("Knight", Figure(customization, 1).name);
            Assert.Equal("Dracula", PlayerPrefs.GetString("ACTUAL_CHARACTER_0"));

            Assert.True(Press(customization, "CloseButton"));
            // The board's characters change only after the screen closes; their names end with the
            // player id, as in Dracula_0.
            Assert.True(Play.Until(() => Characters(controller, 0).All(c => c.name == "Dracula_0"), 5f), Flow.Describe());
            // Player 0 still has two characters after the change.
            Assert.Equal(2, Characters(controller, 0).Count);
            Assert.True(Characters(controller, 1).All(c => c.name == "Knight_1"));
        }

        /// <summary>
        /// A human win pays the result reward. Buying Dracula for coins is refused while the coins
        /// fall short and succeeds after the share reward adds more.
        /// </summary>
        [Fact]
        public void CoinsPurchaseNeedsEnoughEarnedCoins()
        {
            FacebookTestSession.Clear();
            ResultCtrl result = ResultTests.HumanWin(1);
            int coins = Config.Instance.ResultCoinsReward;
            // The win is the only source of coins so far, so COINS equals one ResultCoinsReward.
            Assert.Equal(coins, PlayerPrefs.GetInt("COINS"));
            // The screen is the one held in GameUICtrl's _characterCustomization, opened here from
            // the result's CollectionButton.
            Customization customization = World.Get<Customization>(Flow.Controller().GameUICtrl, "_characterCustomization");
            Animator screen = customization.GetComponent<Animator>();

            Assert.True(World.Press(Child(result, "CollectionButton").GetComponent<Button>()));
            Flow.Wait(0.5f);
            Assert.True(customization.gameObject.activeSelf);
            Assert.False(result.gameObject.activeSelf);
            Assert.True(Press(customization, "ItemsPicker/Content/Item_Dracula/BuyForCoinsButton"));
            Flow.Wait(0.1f);
            // The screen's animator state shows the outcome: NeedCoins when the coins fall short.
            Assert.Equal(Animator.StringToHash("Base Layer.NeedCoins"), screen.GetCurrentAnimatorStateInfo(0).nameHash);
            Assert.Equal(0, PlayerPrefs.GetInt("IN_APP_PRODUCT_Character_Dracula"));
            // A refused coin purchase spends nothing.
            Assert.Equal(coins, PlayerPrefs.GetInt("COINS"));

            // More coins from the Facebook share, then the item is bought with them.
            Assert.True(Press(customization, "CloseButton"));
            Flow.Wait(0.5f);
            Assert.True(World.Press(Child(result, "Facebook/FacebookButton").GetComponent<Button>()));
            // The expected total adds FBCoinsReward for the share; the saved coins are checked
            // against it after the purchase.
            coins += Config.Instance.FBCoinsReward;
            Assert.True(World.Press(Child(result, "CollectionButton").GetComponent<Button>()));
            Flow.Wait(0.5f);
            // _coinsPrice is read from the item itself, so the test holds for any price up to the
            // two rewards combined.
            int price = World.Get<int>(Child(customization, "ItemsPicker/Content/Item_Dracula").GetComponent<InAppProduct>(), "_coinsPrice");
            Assert.True(coins >= price);
            Assert.True(Press(customization, "ItemsPicker/Content/Item_Dracula/BuyForCoinsButton"));
            Flow.Wait(0.1f);
            Assert.Equal(Animator.StringToHash("Base Layer.PurchasedForCoins"), screen.GetCurrentAnimatorStateInfo(0).nameHash);
            Assert.Equal(1, PlayerPrefs.GetInt("IN_APP_PRODUCT_Character_Dracula"));
            // The price comes off the saved coins; for example, 150 coins and a price of 100 leave
            // 50.
            Assert.Equal(coins - price, PlayerPrefs.GetInt("COINS"));
            // The counter text catches up over frames, so it is polled for up to 5 seconds.
            Assert.True(Play.Until(() => Child(customization, "CoinsCounter").GetComponent<Text>().text == "" + (coins - price), 5f));
            Assert.Equal("Dracula", Figure(customization, 0).name);
        }

        /// <summary>
        /// Selecting view 1 moves the highlight to its figure. A weapon used then goes to player 1
        /// only, is saved per player, reaches the board on closing and survives a restart.
        /// </summary>
        [Fact]
        public void ChoiceOfTheSelectedViewIsSavedAndUsedAtTheNextStart()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { ForcedVoteWinner = 0, Powerups = new string[0] });
            Customization customization = OpenFromPause(controller);
            CharacterView first = Child(customization, "CharacterView_0").GetComponent<CharacterView>();
            CharacterView second = Child(customization, "CharacterView_1").GetComponent<CharacterView>();
            Assert.True(first.Selected);
            Assert.True(World.Press(second.GetComponent<Button>()));
            Assert.True(second.Selected);
            Assert.False(first.Selected);
            // The selected figure's body material has Highlight in its name, and the other
            // figure's does not.
            Assert.Contains("Highlight", Figure(customization, 1).transform.Find("body").GetComponent<Renderer>().material.name);
            Assert.DoesNotContain("Highlight", Figure(customization, 0).transform.Find("body").GetComponent<Renderer>().material.name);

            Assert.True(Press(customization, "ItemsPicker/Content/Item_Axe_0/UseButton"));
            Flow.Wait(0.1f);
            Assert.Equal("Axe_0", Weapon(Figure(customization, 1)));
            Assert.Equal("Sword", Weapon(Figure(customization, 0)));
            // Weapons are saved per player under ACTUAL_WEAPON_ followed by the id.
            Assert.Equal("Axe_0", PlayerPrefs.GetString("ACTUAL_WEAPON_1"));
            Assert.Equal("Sword", PlayerPrefs.GetString("ACTUAL_WEAPON_0"));

            Assert.True(Press(customization, "CloseButton"));
            // Passed a WeaponsLocator, Weapon falls back to the locator itself when the hand path
            // is absent and reads its first child.
            Assert.True(Play.Until(() => Characters(controller, 1).All(c => Weapon(c.WeaponsLocator) == "Axe_0"), 5f), Flow.Describe());
            Assert.True(Characters(controller, 0).All(c => Weapon(c.WeaponsLocator) == "Sword"));

            // Restarted from the pause panel, the level starts with the saved weapons.
            GameObject restart = GameObject.Find("UI/Canvas/GameUI/GamePause/CorePanel/RestartButton");
            // The button is found once, before the wait, and then polled until it is active.
            Assert.True(Play.Until(() => restart != null && restart.activeInHierarchy, 2f));
            Assert.True(World.Press(restart.GetComponent<Button>()));
            Assert.True(Play.Until(() => Flow.Controller() != null && Flow.Controller() != controller, 10f), Flow.Describe());
            Assert.True(Flow.StartSequence(), Flow.Describe());
            controller = Flow.Controller();
            // The new level reads the saved weapons, so each player's characters carry the same
            // items as before the restart.
            Assert.True(Characters(controller, 1).All(c => Weapon(c.WeaponsLocator) == "Axe_0"));
            Assert.True(Characters(controller, 0).All(c => Weapon(c.WeaponsLocator) == "Sword"));
        }

        [Fact]
        public void ASelectedViewEnlargesItsFigure()
        {
            GameController controller = Play.Level(new[] { false, false }, 1, new WorldOptions { ForcedVoteWinner = 0, Powerups = new string[0] });
            // A device drawing 60 frames a second.
            EngineHost.DeltaTime = 1f / 60f;
            Customization customization = OpenFromPause(controller);
            // The scale before selection is the baseline; after a second of frames it must exceed
            // it by more than 10%.
            float scale = Figure(customization, 1).transform.localScale.x;
            Assert.True(World.Press(Child(customization, "CharacterView_1").GetComponent<Button>()));
            Flow.Wait(1f);
            Assert.True(Figure(customization, 1).transform.localScale.x > scale * 1.1f, "scale " + Figure(customization, 1).transform.localScale.x);
        }

        /// <summary>
        /// Three menu starts: one with no listing, one with the bundle paid, and a fresh one where
        /// buying the bundle again still unlocks.
        /// </summary>
        [Fact]
        public void MenuPurchasesShowTheStoresAnswerAndUnlockWithTheChain()
        {
            // A store that lists no products: purchases are not available.
            GoogleIABTestStore.Clear();
            TitleCtrl title = MenuOnPaidPage(false);
            Assert.True(Press(title, "BuyButton"));
            Assert.StartsWith("Purchases not available.", MenuMessage());

            // The example's store: the bundle's price against the eight single playgrounds' summed prices.
            GoogleIABTestStore.SetPaid("playground_allplayground");
            title = MenuOnPaidPage();
            Assert.Equal("1,99 €", Child(title, "Chain/Price").GetComponent<Text>().text);
            GameObject offer = GameObject.Find("UI/Canvas/MainMenuPanel/SpecialOffer/BuyAllButton");
            Assert.Equal("9,99 €", Child(offer.transform, "SpecialPrice").GetComponent<Text>().text);
            Assert.Equal("19.42", Child(offer.transform, "OriginalPrice").GetComponent<Text>().text);
            Assert.Empty(EngineHost.Exceptions);

            // The page's own product is not paid: refused, still locked.
            Assert.True(Press(title, "BuyButton"));
            Flow.Wait(0.2f);
            Assert.Equal("Unable to purchase product at this time.", MenuMessage());
            Assert.Equal(0, PlayerPrefs.GetInt("IN_APP_PRODUCT_Playground_FrozenLake_2"));
            Assert.True(Child(title, "Chain").activeSelf);
            // After the refusal, PurchasingBreak is hidden and the chain stays.
            Assert.False(Child(title, "PurchasingBreak").activeSelf);
            Assert.True(Press(GameObject.Find("UI/Canvas/MessagePanel").transform, "CloseButton"));

            // The bundle is paid: the chain opens and every playground is owned.
            Animator chain = Child(title, "Chain/LockChain").GetComponent<Animator>();
            Assert.True(World.Press(offer.GetComponent<Button>()));
            // The LockChain animator reaching Unlock within a second shows the chain began to
            // open; PurchasingBreak clears later, when the purchase completes.
            Assert.True(Play.Until(() => chain.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Unlock"), 1f));
            Assert.True(Play.Until(() => !Child(title, "PurchasingBreak").activeSelf, 5f), Flow.Describe());
            // The bundle unlocks its own id and all eight single playgrounds, and
            // SOME_PLAYGROUND_PURCHASED is set as well.
            foreach (string id in new[] { "AllPlayground", "GreenIsland_3", "GreenIsland_4", "FrozenLake_2", "FrozenLake_3", "FrozenLake_4", "Volcano_2", "Volcano_3", "Volcano_4" })
            {
                Assert.Equal(1, PlayerPrefs.GetInt("IN_APP_PRODUCT_Playground_" + id));
            }
            Assert.Equal(1, PlayerPrefs.GetInt("SOME_PLAYGROUND_PURCHASED"));
            Assert.False(Child(title, "Chain").activeSelf);

            // A fresh install knows nothing of it; buying it again, the store answers "already owned", which unlocks.
            title = MenuOnPaidPage();
            Assert.Equal(0, PlayerPrefs.GetInt("IN_APP_PRODUCT_Playground_FrozenLake_2"));
            Assert.True(World.Press(GameObject.Find("UI/Canvas/MainMenuPanel/SpecialOffer/BuyAllButton").GetComponent<Button>()));
            Assert.True(Play.Until(() => !Child(title, "PurchasingBreak").activeSelf, 5f), Flow.Describe());
            Assert.Equal(1, PlayerPrefs.GetInt("IN_APP_PRODUCT_Playground_FrozenLake_2"));
            Assert.False(Child(title, "Chain").activeSelf);
        }

        // The menu after the splash, scrolled by its dot to the page sold in the store.
        private static TitleCtrl MenuOnPaidPage(bool storeListing = true)
        {
            // Each call builds a new world before showing the menu.
            Play.World(new WorldOptions { StoreListing = storeListing });
            Assert.True(Flow.SplashToMenu(), Flow.Describe());
            ScrollDotsCtrl dots = GameObject.Find("UI/Canvas/MainMenuPanel/ScrollDots").GetComponent<ScrollDotsCtrl>();
            // A pointer event with Dot_PageID_2 as its selected object stands for a tap on that
            // dot.
            dots.ProcessDotTouch(new PointerEventData { selectedObject = Child(dots, "Dot_PageID_2") });
            TitleCtrl title = GameObject.Find("UI/Canvas/MainMenuPanel/Title").GetComponent<TitleCtrl>();
            ScrollRectSnap snap = GameObject.Find("UI/Canvas/MainMenuPanel/ScrollView").GetComponent<ScrollRectSnap>();
            ScrollRecord page = null;
            // ActualPageIndex fills page through ref, so page holds the record of page 2 once the
            // wait ends.
            Assert.True(Play.Until(() => snap.ActualPageIndex(ref page) == 2, 5f), Flow.Describe());
            // A further second lets the scroll settle before the title's chain is checked.
            Flow.Wait(1f);
            Assert.Equal("Playground_FrozenLake_2", page.InAppProductId);
            Assert.True(Child(title, "Chain").activeSelf);
            return title;
        }

        /// <summary>
        /// Asserts that the menu's message panel exists and returns its text; unlike Message, it
        /// does not check that the panel is active.
        /// </summary>
        private static string MenuMessage()
        {
            GameObject panel = GameObject.Find("UI/Canvas/MessagePanel");
            Assert.NotNull(panel);
            return panel.transform.Find("Message").GetComponent<Text>().text;
        }

        // The program's way in: splash (which starts the store), main menu, level 1 from its button; two human players.
        private static GameController StartFromSplash(bool storeListing = true)
        {
            // StoreListing false gives a store that lists no products, and the default true uses
            // the example's listing.
            Play.World(new WorldOptions { AiPlayers = new[] { false, false }, ForcedVoteWinner = 0, Powerups = new string[0], StoreListing = storeListing });
            Assert.True(Flow.SplashToMenu(), Flow.Describe());
            Assert.True(Flow.StartLevelFromMenu(1), Flow.Describe());
            Assert.True(Flow.StartSequence(), Flow.Describe());
            return Flow.Controller();
        }

        private static Customization OpenFromPause(GameController controller)
        {
            GameObject pause = GameObject.Find("UI/Canvas/GameUI/GamePause/PauseButton");
            // The pause button is polled for up to 5 seconds until it is active.
            Assert.True(Play.Until(() => pause.activeInHierarchy, 5f), Flow.Describe());
            Assert.True(World.Press(pause.GetComponent<Button>()));
            GameObject open = GameObject.Find("UI/Canvas/GameUI/GamePause/CorePanel/CustomizationButton");
            Assert.True(World.Press(open.GetComponent<Button>()));
            // Half a second of frames lets the screen open before it is checked.
            Flow.Wait(0.5f);
            Customization customization = World.Get<Customization>(controller.GameUICtrl, "_characterCustomization");
            Assert.True(customization.gameObject.activeInHierarchy);
            return customization;
        }

        /// <summary>
        /// Presses the button at path under parent, runs 0.1 seconds of frames, and returns whether
        /// the press was taken.
        /// </summary>
        private static bool Press(Component parent, string path)
        {
            bool pressed = World.Press(Child(parent, path).GetComponent<Button>());
            Flow.Wait(0.1f);
            return pressed;
        }

        /// <summary>
        /// Reads the customization screen's own message panel and asserts that it is shown.
        /// </summary>
        private static string Message(Customization customization)
        {
            GameObject panel = Child(customization, "MessagePanel");
            Assert.True(panel.activeSelf);
            return panel.transform.Find("Message").GetComponent<Text>().text;
        }

        // The model a customization view shows.
        private static GameObject Figure(Customization customization, int playerId)
        {
            // The model is the first child of the view's 3DContainer.
            return Child(customization, "CharacterView_" + playerId + "/ModelLocator/3DContainer").transform.GetChild(0).gameObject;
        }

        /// <summary>
        /// Returns the name of the first child under a figure's right hand, or under the given
        /// object itself when that path is absent; returns null when nothing is held.
        /// </summary>
        private static string Weapon(GameObject figureOrLocator)
        {
            Transform hand = figureOrLocator.transform.Find("Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R") ?? figureOrLocator.transform;
            return hand.childCount > 0 ? hand.GetChild(0).name : null;
        }

        private static List<Character> Characters(GameController controller, int playerId)
        {
            // Keeps only the controller's characters that belong to the given player.
            return controller.CharactersList().FindAll(c => c.PlayerId == playerId);
        }

        private static GameObject Child(Component parent, string path)
        {
            // A missing path fails here with its name in the message, instead of as a null
            // reference further on.
            Transform child = parent.transform.Find(path);
            Assert.True(child != null, "no " + path);
            return child.gameObject;
        }
    }
}
