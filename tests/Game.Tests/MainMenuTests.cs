/*
 * Drives the main menu scene through the simulated engine host and checks paging, page and level
 * locks, purchases, the remembered page, the info panel and the promo panel. Each test builds a
 * world with two human players, reaches the menu (by loading it or through the splash), presses
 * objects by hierarchy path and waits with Play.Until for positions, child counts or states to
 * settle. Every helper finds objects by path under the panel constant, so the tests depend on the
 * exact scene hierarchy and object names. The store test double and PlayerPrefs are state shared
 * between tests: the purchase test clears the store before and after, and the reopen test reads
 * and overwrites the record key the menu writes.
 */
using System.Collections.Generic;
using Common;
using Example;
using UI;
using UI.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// Root of every path used here; GameObject.Find returns only active objects, so a path
        /// that is missing or under an inactive parent yields null.
        /// </summary>
        private const string Panel = "UI/Canvas/MainMenuPanel/";
        /// <summary>
        /// Page N of the scroll lives at Pages + "Page_N", and its main button at
        /// "Page_N/Content/MainButton".
        /// </summary>
        private const string Pages = Panel + "ScrollView/Content/";
        /// <summary>
        /// PlayerPrefs key under which the menu keeps the page of the last level started and which
        /// it reads when it opens.
        /// </summary>
        private const string RecordKey = "MAIN_MENU_ACTUAL_RECORD_ID";

        /// <summary>
        /// One page is one Screen.width wide: page N is settled when the content's local x is
        /// exactly -N * Screen.width.
        /// </summary>
        [Fact]
        public void DraggingSnapsToTheNearestPageAndDotsTitlesAndBackgroundsFollow()
        {
            Menu();
            Transform content = GameObject.Find(Panel + "ScrollView/Content").transform;
            Transform background = GameObject.Find(Panel + "Background").transform;
            // Kept to show that the background moves left as the content moves forward a page.
            float backgroundAtStart = background.localPosition.x;

            // A drag past half a page: the content stays where the finger holds it, and snaps on to page 1 once released.
            Drag(content, -0.6f * Screen.width);
            // While the button is held the content stays at the dragged offset (checked to one
            // decimal), with no snapping yet.
            Assert.Equal(-0.6f * Screen.width, content.localPosition.x, 1);
            // Releasing the button (false) lets the snap run; -0.6 of a width is past half a page,
            // so the nearest page is 1, at x = -Screen.width.
            EngineHost.SetMouse(new Vector3(640f, 360f, 0f), false);
            // Exact float equality: the snap has to land on the page position itself, not just
            // come near it.
            Assert.True(Play.Until(() => content.localPosition.x == -Screen.width, 5f), "x " + content.localPosition.x);
            Assert.Equal(1, PageIndex());
            // Only the indicator for index 1 is active in each group; AssertOnlyActive checks
            // every index from 0 to the group's child count.
            AssertOnlyActive(Panel + "ScrollDots", "Dot_PageID_{0}/Current", 1);
            AssertOnlyActive(Panel + "Title/Titles", "Title_{0}", 1);
            AssertOnlyActive(Panel + "Title/Backgrounds", "Bg_{0}", 1);
            Assert.True(background.localPosition.x < backgroundAtStart);

            // Less than half a page: back to the same page.
            Drag(content, 0.3f * Screen.width);
            // From -1.0 width a drag of +0.3 leaves the content at -0.7 width, nearer page 1 than
            // page 0, so release brings it back to -Screen.width.
            EngineHost.SetMouse(new Vector3(640f, 360f, 0f), false);
            Assert.True(Play.Until(() => content.localPosition.x == -Screen.width, 5f), "x " + content.localPosition.x);

            // A dot takes the scroll to its page.
            TapDot(3);
            // A dot jumps two pages at once, and the snap lands straight on -3 * Screen.width.
            Assert.True(Play.Until(() => content.localPosition.x == -3 * Screen.width, 5f), "x " + content.localPosition.x);
            Assert.Equal(3, PageIndex());
            AssertOnlyActive(Panel + "ScrollDots", "Dot_PageID_{0}/Current", 3);
            AssertOnlyActive(Panel + "Title/Titles", "Title_{0}", 3);
        }

        [Fact]
        public void LockedPageAndLockedLevelsRefuseAndAFreePageOpensAndCloses()
        {
            Menu();
            // An opened page detail is put under this container: one child means a detail is open,
            // none means it is closed.
            Transform detailContainer = GameObject.Find(Panel + "RecordDetailPanel/RecordDetailContainer").transform;

            // Page 0 is free: its detail shows level 1 open and level 2 chained until level 1 is finished.
            Assert.True(Example.World.Press(Pages + "Page_0/Content/MainButton"));
            Assert.True(Play.Until(() => detailContainer.childCount == 1, 1f));
            // Chained reads the LevelChainImage of a button in the open detail: active means the
            // level is locked.
            Assert.False(Chained("LevelButton_ID_1"));
            Assert.True(Chained("LevelButton_ID_2"));
            // A chained level refuses the press, so no scene load starts.
            Assert.False(Example.World.Press("LevelButton_ID_2"));
            Example.World.Press(detailContainer.Find("Detail/Content/BackButton").GetComponent<Button>());
            // The scroll dots are hidden while a detail is open and come back once it has left the
            // container.
            Assert.True(Play.Until(() => detailContainer.childCount == 0 && GameObject.Find(Panel + "ScrollDots") != null, 1f));
            // After closing, page 0's level buttons are no longer active in the hierarchy.
            Assert.False(LevelButton(0, 1).gameObject.activeInHierarchy);

            // Page 1 (free, 2 players): its levels wait for Green Island's single-player levels or a bought playground.
            TapDot(1);
            // Waiting for the index and an exact settle keeps the next press from hitting a page
            // still moving into place.
            Assert.True(Play.Until(() => PageIndex() == 1 && PageSettled(), 5f));
            Assert.True(Example.World.Press(Pages + "Page_1/Content/MainButton"));
            Assert.True(Play.Until(() => detailContainer.childCount == 1, 1f));
            Assert.True(Chained("LevelButton_ID_1"));
            // Level 1 of the two-player page is locked on a fresh start, like the single-player
            // level 2 above.
            Assert.False(Example.World.Press("LevelButton_ID_1"));
            Example.World.Press(detailContainer.Find("Detail/Content/BackButton").GetComponent<Button>());
            Assert.True(Play.Until(() => detailContainer.childCount == 0 && GameObject.Find(Panel + "ScrollDots") != null, 1f));

            // Page 2's product is neither free nor bought: the page does not open; the title shows the chain, the buy
            // button and, with no product list, "connecting..." for the price.
            TapDot(2);
            Assert.True(Play.Until(() => PageIndex() == 2 && PageSettled(), 5f));
            Example.World.Press(Pages + "Page_2/Content/MainButton");
            // A refused page has nothing to wait for, so a fixed number of frames runs before
            // checking that the container is still empty.
            EngineHost.RunFrames(10);
            Assert.Equal(0, detailContainer.childCount);
            Assert.True(GameObject.Find(Panel + "Title/Chain") != null);
            Assert.True(GameObject.Find(Panel + "Title/BuyButton") != null);
            // Menu() loads the menu scene directly; here the price text is the placeholder, while
            // the purchase test, which comes through the splash, sees a price.
            Assert.Equal("connecting...", GameObject.Find(Panel + "Title/Chain/Price").GetComponent<Text>().text);
            // The menu scene is still loaded: the locked page started nothing.
            Assert.Equal(Example.World.MenuScene, Application.loadedLevel);
        }

        [Fact]
        public void APageOpenedAgainRightAfterItsBackButtonStaysOpen()
        {
            // A back press followed within two frames by a new open of the same page must leave
            // the detail open.
            Menu();
            Transform detailContainer = GameObject.Find(Panel + "RecordDetailPanel/RecordDetailContainer").transform;
            Assert.True(Example.World.Press(Pages + "Page_0/Content/MainButton"));
            Assert.True(Play.Until(() => detailContainer.childCount == 1, 1f));
            Transform detail = detailContainer.Find("Detail");
            Example.World.Press(detail.Find("Content/BackButton").GetComponent<Button>());
            // Two frames is short enough that the second open comes while the closing is still
            // under way.
            EngineHost.RunFrames(2);
            Assert.True(Example.World.Press(Pages + "Page_0/Content/MainButton"));

            // Half a second lets any remaining closing step run before the checks.
            Flow.Wait(0.5f);
            // The detail is still under the container and its content visible, and the dots stay
            // hidden as for an open detail.
            Assert.Same(detailContainer, detail.parent);
            Assert.True(detail.Find("Content").gameObject.activeSelf);
            Assert.Null(GameObject.Find(Panel + "ScrollDots"));
        }

        [Fact]
        public void ABoughtPlaygroundOpensItsPageAndEveryMultiplayerLevel()
        {
            // The test store is static and shared; clearing it here and in finally keeps a paid
            // product from reaching other tests.
            GoogleIABTestStore.Clear();
            try
            {
                Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
                // Coming through the splash is what gives the menu a product list with prices for
                // page 2's title.
                Assert.True(Flow.SplashToMenu());
                Transform detailContainer = GameObject.Find(Panel + "RecordDetailPanel/RecordDetailContainer").transform;
                TapDot(2);
                Assert.True(Play.Until(() => PageIndex() == 2 && PageSettled(), 5f));
                Assert.Equal("1,99 €", GameObject.Find(Panel + "Title/Chain/Price").GetComponent<Text>().text);

                // Not paid: the store refuses, and the page stays locked.
                Assert.True(Example.World.Press(Panel + "Title/BuyButton"));
                // The PurchasingBreak object exists while a purchase is running; its going away
                // means the store has answered.
                Assert.True(Play.Until(() => GameObject.Find(Panel + "Title/PurchasingBreak") == null, 1f));
                // The kit is queried with the mixed-case id while the store is marked paid with
                // the lowercase one; these assertions pass only if both name the same product.
                Assert.False(Singleton().IsInAppProductPurchased("Playground_FrozenLake_2"));
                Example.World.Press(Pages + "Page_2/Content/MainButton");
                EngineHost.RunFrames(10);
                Assert.Equal(0, detailContainer.childCount);

                // Paid: the chain unlocks and goes, and the page opens.
                GoogleIABTestStore.SetPaid("playground_frozenlake_2");
                Assert.True(Example.World.Press(Panel + "Title/BuyButton"));
                // A longer wait than for the refusal, since a successful purchase also unlocks the
                // page.
                Assert.True(Play.Until(() => GameObject.Find(Panel + "Title/PurchasingBreak") == null, 3f));
                Assert.True(Singleton().IsInAppProductPurchased("Playground_FrozenLake_2"));
                Assert.Null(GameObject.Find(Panel + "Title/Chain"));
                Assert.Null(GameObject.Find(Panel + "Title/BuyButton"));
                Example.World.Press(Pages + "Page_2/Content/MainButton");
                Assert.True(Play.Until(() => detailContainer.childCount == 1, 1f));
                Assert.False(Chained("LevelButton_ID_1"));
                Assert.True(GameObject.Find("LevelButton_ID_1").GetComponent<Button>().interactable);
                // Page 1's level 6 opens too: a bought playground unlocks every multiplayer level,
                // not just its own page.
                Assert.True(LevelButton(1, 6).interactable);
                // The single-player chain stays as it was.
                Assert.False(LevelButton(0, 2).interactable);
            }
            finally
            {
                // Runs even when an assertion fails, so the paid state never outlives this test.
                GoogleIABTestStore.Clear();
            }
        }

        [Fact]
        public void FinishingALevelThroughTheResultScreenUnlocksTheNextAndItsPressLoadsItsScene()
        {
            Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
            Assert.True(Flow.SplashToMenu());
            Assert.True(Flow.StartLevelFromMenu(1));
            // Describe gives the flow's current state as the failure message.
            Assert.True(Flow.StartSequence(), Flow.Describe());
            // Player 0 hits the other castle with each of its bombs; the result screen records the win.
            for (int i = 0; i < new WorldOptions().BombsPerPlayer; i++)
            {
                // One score per bomb of the default options; with every bomb scored, player 0 is
                // the winner the result screen records.
                MessengerGlobal<int>.Broadcast("INGAME_PLAYER_SCORED", 0);
            }
            // Going through the result screen is what records level 1 as finished before the menu
            // reopens.
            Assert.True(Flow.ResultToMenu(), Flow.Describe());

            Assert.True(Example.World.Press(Pages + "Page_0/Content/MainButton"));
            EngineHost.RunFrames(10);
            // Level 2 is unlocked once level 1 is finished, while level 3 still refuses because
            // level 2 is not.
            Assert.False(Chained("LevelButton_ID_2"));
            Assert.False(Example.World.Press("LevelButton_ID_3"));
            // One finished single-player level does not unlock page 1's two-player level 1.
            Assert.False(LevelButton(1, 1).interactable);
            Assert.True(Example.World.Press("LevelButton_ID_2"));
            // Scene index = page * 6 + id + 1; page 0, level 2 gives 3.
            Assert.True(Play.Until(() => Application.loadedLevel == 0 * 6 + 2 + 1, 5f));
        }

        [Fact]
        public void ALevelPressLoadsScenePageTimesSixPlusIdPlusOneAndTheMenuReopensOnItsPage()
        {
            Menu();
            TapDot(3);
            Assert.True(Play.Until(() => PageIndex() == 3 && PageSettled(), 5f));
            Assert.True(Example.World.Press(Pages + "Page_3/Content/MainButton"));
            EngineHost.RunFrames(10);
            Assert.True(Example.World.Press("LevelButton_ID_1"));
            // Page 3, level 1: 3 * 6 + 1 + 1 = 20.
            Assert.True(Play.Until(() => Application.loadedLevel == 3 * 6 + 1 + 1, 5f));
            // The scene at that index is the how-to-play scene named after the tutorial level.
            Assert.Equal("HowToPlay_Level_ID_" + Example.World.TutorialLevel, Application.loadedLevelName);
            // Starting the level stored its page, 3, under the record key.
            Assert.Equal(3, PlayerPrefs.GetInt(RecordKey));

            // The next start of the menu opens on that page.
            Flow.Controller().Reset();
            // Loading the menu again reads the record key and opens on page 3 without any dot or
            // drag.
            EngineHost.LoadScene(Example.World.MenuScene);
            Assert.True(Play.Until(() => PageIndex() == 3 && PageSettled(), 5f));

            // A page remembered by a build with more pages is clamped to the last page.
            PlayerPrefs.SetInt(RecordKey, 9);
            // 9 is beyond the last page index, 3; the menu clamps it and writes 3 back.
            EngineHost.LoadScene(Example.World.MenuScene);
            // One step is enough for the clamped value to be stored.
            EngineHost.Step();
            Assert.Equal(3, PlayerPrefs.GetInt(RecordKey));
            Assert.True(Play.Until(() => PageIndex() == 3 && PageSettled(), 5f));
        }

        [Fact]
        public void InfoPanelOpensClosesAndOpensItsAddresses()
        {
            Menu();
            // The MainMenu component holds the private _infoPanelShowed flag, read through
            // World.Get.
            MainMenu mainMenu = GameObject.Find(Panel + "MainMenu").GetComponent<MainMenu>();
            Assert.Null(GameObject.Find(Panel + "InfoPanel"));
            Assert.True(Example.World.Press(Panel + "InfoButton"));
            Assert.NotNull(GameObject.Find(Panel + "InfoPanel"));
            // While the info panel is up, the info button and the scroll dots are removed.
            Assert.Null(GameObject.Find(Panel + "InfoButton"));
            Assert.Null(GameObject.Find(Panel + "ScrollDots"));
            Assert.True(Example.World.Get<bool>(mainMenu, "_infoPanelShowed"));

            // OpenedUrls records each URL the game asks the engine to open; cleared so indices 0
            // to 2 follow the three presses in order.
            EngineHost.OpenedUrls.Clear();
            Assert.True(Example.World.Press(Panel + "InfoPanel/WWWButton"));
            Assert.True(Example.World.Press(Panel + "InfoPanel/ContactUsButton"));
            Assert.True(Example.World.Press(Panel + "InfoPanel/ThanksButton"));
            Assert.Equal(3, EngineHost.OpenedUrls.Count);
            Assert.Equal("http://www.studio.example", EngineHost.OpenedUrls[0]);
            // Subject and body are percent-encoded: spaces appear as %20, and no plus sign may
            // appear anywhere.
            Assert.Matches(@"^mailto:support@studio\.example\?subject=[^ +&]+%20-%20Contact%20Us\.&body=Help%20Us%20improve%20Your%20game\.", EngineHost.OpenedUrls[1]);
            Assert.DoesNotContain("+", EngineHost.OpenedUrls[1]);
            Assert.Matches(@"^http://www\.studio\.example/Projects/\w+/WebRedirect/SpecialThanks\.html$", EngineHost.OpenedUrls[2]);

            Assert.True(Example.World.Press(Panel + "InfoPanel/CloseButton"));
            // The flag clears on the press itself, while the panel may take up to 2 s to leave.
            Assert.False(Example.World.Get<bool>(mainMenu, "_infoPanelShowed"));
            Assert.True(Play.Until(() => GameObject.Find(Panel + "InfoPanel") == null, 2f));
            Assert.NotNull(GameObject.Find(Panel + "InfoButton"));
            Assert.NotNull(GameObject.Find(Panel + "ScrollDots"));
        }

        [Fact]
        public void PromoPanelShowsAfterTheCountedStartsAndOpensItsAddress()
        {
            // The scene's threshold is 2: shown at the third start, then the threshold grows by one a showing.
            Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
            // Start numbers, counting from 1, at which the promo panel reached its Shown state.
            List<int> shownAt = new List<int>();
            for (int start = 1; start <= 7; start++)
            {
                // Each reload of the menu scene counts as one start for the promo panel.
                EngineHost.LoadScene(Example.World.MenuScene);
                Assert.True(Play.Until(Flow.MenuReady));
                // 90 frames give the panel's animator time to reach Shown when it is due.
                EngineHost.RunFrames(90);
                if (JennyState("Shown"))
                {
                    shownAt.Add(start);
                }
            }
            // With threshold 2, starts 1 and 2 pass and 3 shows; at threshold 3, starts 4 and 5
            // pass and 6 shows; 7 does not.
            Assert.Equal(new[] { 3, 6 }, shownAt);
            // The PlayerPrefs counter under this key reads 4 after the seventh start.
            Assert.Equal(4, PlayerPrefs.GetInt("JENNYS_IGNORED_STARTS_COUNT"));
            EngineHost.OpenedUrls.Clear();
            // The panel's button opens exactly one URL, and the panel then animates to Hidden.
            Assert.True(Example.World.Press(Panel + "JennyPanel/Button"));
            Assert.Matches(@"^http://www\.\w+\.example/Projects/\w+/WebRedirect/\w+\.html$", Assert.Single(EngineHost.OpenedUrls));
            Assert.True(Play.Until(() => JennyState("Hidden"), 1f));
        }

        // ---- helpers ----------------------------------------------------------------------------------------

        private static void Menu()
        {
            // Both flags false make both players human; the menu scene loads directly, not through
            // the splash.
            Play.World(new WorldOptions { AiPlayers = new[] { false, false } });
            EngineHost.LoadScene(Example.World.MenuScene);
            Assert.True(Play.Until(Flow.MenuReady));
        }

        private static AppStoreKit Singleton()
        {
            // The store kit is a process-wide singleton, so its purchase state outlives a single
            // scene.
            return valdetix.Sys.Singleton<AppStoreKit>.Instance;
        }

        private static ScrollRectSnap Snap()
        {
            return GameObject.Find(Panel + "ScrollView").GetComponent<ScrollRectSnap>();
        }

        private static int PageIndex()
        {
            ScrollRecord record = null;
            // ActualPageIndex takes a ref record; it is passed null, and only the returned index
            // is used.
            return Snap().ActualPageIndex(ref record);
        }

        private static bool PageSettled()
        {
            Transform content = GameObject.Find(Panel + "ScrollView/Content").transform;
            // True only when the content stands exactly at the current page's position, -index *
            // Screen.width.
            return content.localPosition.x == -PageIndex() * Screen.width;
        }

        // A finger (the mouse here) held on the scroll view while the scroll rect moves its content with it.
        private static void Drag(Transform content, float dx)
        {
            // The button is held (true) before stepping, so the scroll rect treats the moves as a
            // drag and does not snap.
            EngineHost.SetMouse(new Vector3(640f, 360f, 0f), true);
            Vector3 start = content.localPosition;
            for (int i = 1; i <= 10; i++)
            {
                EngineHost.Step();
                // Step i puts the content at i tenths of dx; dx = -0.6 width moves it 0.06 width a
                // step and ends at start.x + dx.
                content.localPosition = new Vector3(start.x + dx * i / 10f, start.y, start.z);
            }
            // One more held step lets the scroll rect take in the final position before the test
            // releases the button.
            EngineHost.Step();
        }

        // The dot's EventTrigger: the event system hands the touched dot to ProcessDotTouch.
        private static void TapDot(int page)
        {
            GameObject dot = GameObject.Find(Panel + "ScrollDots/Dot_PageID_" + page);
            // ScrollDotsCtrl sits on the dot's parent and finds the page from selectedObject, so
            // the event carries only the dot.
            dot.transform.parent.GetComponent<ScrollDotsCtrl>().ProcessDotTouch(new PointerEventData { selectedObject = dot });
        }

        private static Button LevelButton(int page, int id)
        {
            ScrollRecord record = GameObject.Find(Pages + "Page_" + page).GetComponent<ScrollRecord>();
            // Reads the page's private _recordDetail, so buttons of pages whose detail is not open
            // can still be checked, such as page 1's level 6 while page 2 is open.
            return Example.World.Get<ScrollRecordDetail>(record, "_recordDetail").transform.Find("Content/LevelButton_ID_" + id).GetComponent<Button>();
        }

        private static bool Chained(string buttonPath)
        {
            // GameObject.Find finds only active objects, so the button must be in an open detail;
            // activeSelf of its chain image is the lock.
            return GameObject.Find(buttonPath).transform.Find("LevelChainImage").gameObject.activeSelf;
        }

        private static void AssertOnlyActive(string parent, string format, int index)
        {
            Transform t = GameObject.Find(parent).transform;
            for (int i = 0; i < t.childCount; i++)
            {
                // Expects the children to be named with consecutive indices from 0, one for each
                // child.
                Transform child = t.Find(string.Format(format, i));
                // The message names the child and its state, so a failure shows which indicator
                // was wrong.
                Assert.True(child.gameObject.activeSelf == (i == index), string.Format(format, i) + " active " + child.gameObject.activeSelf);
            }
        }

        private static bool JennyState(string state)
        {
            Animator animator = GameObject.Find(Panel + "JennyPanel").GetComponent<Animator>();
            // Compares the hash of layer 0's current state with the full path, e.g. "Base
            // Layer.Shown".
            return animator.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer." + state);
        }
    }
}
