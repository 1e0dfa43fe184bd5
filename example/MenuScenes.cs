// Scene 0 (splash, music), scene 1 (main menu: four pages, Green Island's single-player and 2-player levels, Frozen
// Lake sold in the store, the tutorial; the page detail panels, title with its buy button, the all-playgrounds offer,
// message panel, dots, clouds, info and promo panels) and the tutorial scene, built as the scene files would hold them.
using System.Collections.Generic;
using Common;
using Tutorial;
using UI;
using UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class MenuScenes
    {
        public static void BuildSplash()
        {
            // The splash controller gets a duration of 1.0.
            World.Add<SplashCtrl>(World.Obj("Splash", null), "_duration", 1.0f);
            GameObject music = World.Obj("Music", null);
            AudioSource source = World.Add<AudioSource>(music);
            // The music source does not start by itself and loops once started.
            source.playOnAwake = false;
            source.loop = true;
            World.Add<MusicCtrl>(music, "_soundClip", new AudioClip("Music", 120f), "_audioSource", source);
            World.Add<RunMusic>(music);
        }

        /// <summary>
        /// PageNames and PageProducts are parallel arrays indexed by page. The page count that
        /// sizes the scroll content, dots, pages and titles comes from PageNames. "FREE" marks a
        /// page with nothing to buy.
        /// </summary>
        public static readonly string[] PageNames = { "Green Island", "Green Island 2 players", "Frozen Lake 2 players", "How to play" };
        public static readonly string[] PageProducts = { "FREE", "FREE", "Playground_FrozenLake_2", "FREE" };

        /// <summary>
        /// Builds the main menu: camera, screen-sized canvas, a horizontally snapping page strip
        /// with dots, the pages, the title, message, offer, info and promo panels. MainMenu is
        /// created before the pages and the title before the offer, because each is handed to what
        /// follows.
        /// </summary>
        public static void BuildMenu()
        {
            World.Add<MainMenuController>(World.Obj("GameController", null));
            World.Obj("Sfx", World.Obj("GObjects", null));
            GameObject levelsInfo = World.Obj("LevelsInfo", null);
            Prefabs.MakeLevelsList(levelsInfo);
            LevelsList levels = levelsInfo.GetComponent<LevelsList>();

            GameObject cameraObj = World.Obj("Main Camera", null, new Vector3(0f, 0f, -10f));
            cameraObj.tag = "MainCamera";
            World.Add<Camera>(cameraObj);

            GameObject canvasObj = World.UiObj("Canvas", World.Obj("UI", null));
            ((RectTransform)canvasObj.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            Canvas canvas = World.Add<Canvas>(canvasObj);
            GameObject panel = World.UiObj("MainMenuPanel", canvasObj);

            // The pages lie side by side, one screen width apart; the snap point is the screen's centre.
            GameObject scrollView = World.UiObj("ScrollView", panel);
            GameObject content = World.UiObj("Content", scrollView);
            ((RectTransform)scrollView.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            ((RectTransform)content.transform).sizeDelta = new Vector2(Screen.width * PageNames.Length, Screen.height);
            ScrollRect scrollRect = World.Add<ScrollRect>(scrollView);
            scrollRect.content = (RectTransform)content.transform;
            ScrollRectSnap snap = World.Add<ScrollRectSnap>(scrollView, "_content", content, "_elasticity", 8f);
            GameObject background = World.UiObj("Background", panel);
            ((RectTransform)background.transform).sizeDelta = new Vector2(Screen.width * 2, Screen.height);
            World.Add<MovableBg>(background, "_scroll", scrollRect);

            // A dot per page: the dot object takes the touch (EventTrigger → ProcessDotTouch), its child marks the
            // current page.
            GameObject dots = World.UiObj("ScrollDots", panel);
            List<GameObject> dotMarks = new List<GameObject>();
            for (int i = 0; i < PageNames.Length; i++)
            {
                // Only the "Current" marks go into the dot controller's list, in page order.
                dotMarks.Add(World.UiObj("Current", World.UiObj("Dot_PageID_" + i, dots)));
            }
            World.Add<ScrollDotsCtrl>(dots, "_dots", dotMarks, "_scrollRectSnap", snap);
            World.UiObj("RecordDetailContainer", World.UiObj("RecordDetailPanel", panel));

            GameObject clouds = World.UiObj("Clouds", canvasObj);
            CloudsUICtrl cloudsCtrl = World.Add<CloudsUICtrl>(clouds, "_animator", World.Animate(clouds, Animations.Clouds));

            GameObject adButton = World.UiObj("AdvertisementButton", panel);
            MainMenu mainMenu = World.Add<MainMenu>(World.UiObj("MainMenu", panel), "_canvas", canvas, "_cloudsUI", cloudsCtrl,
                "_scrollRectSnap", snap, "_advertisementButton", World.Add<Button>(adButton));

            for (int i = 0; i < PageNames.Length; i++)
            {
                Page(content, i, snap, mainMenu, levels);
            }
            TitleCtrl title = Title(panel, canvas, snap);
            // The menu's message panel uses handler id 0.
            MessagePanel(canvasObj, 0);

            // The all-playgrounds offer: the bundle price against the summed single prices.
            GameObject offer = World.UiObj("SpecialOffer", panel);
            // The buy-all button calls the title's purchase, so the title must exist first.
            GameObject offerButton = World.UiObj("BuyAllButton", offer);
            World.Add<Button>(offerButton).onClick.AddListener(title.PurchaseAllPlaygrounds);
            World.Add<PlaygroundsSpecialOfferCtrl>(offer, "_buttonContainer", offerButton, "_specialPriceText", World.Add<Text>(World.UiObj("SpecialPrice", offerButton)),
                "_originalPriceText", World.Add<Text>(World.UiObj("OriginalPrice", offerButton)));
            Info(panel, dots);
            Jenny(panel);
        }

        // A page: its main button opens the detail panel holding its level buttons (the tutorial's page has one, with
        // no chain).
        private static void Page(GameObject content, int pageIndex, ScrollRectSnap snap, MainMenu mainMenu, LevelsList levels)
        {
            // Each page covers levels pageIndex*6+1 to pageIndex*6+6. For example, page 2 holds
            // levels 13 to 18. A page is the tutorial when its first level number equals
            // World.TutorialLevel.
            bool tutorial = pageIndex * 6 + 1 == World.TutorialLevel;
            GameObject page = World.UiObj("Page_" + pageIndex, content);
            // Pages sit one screen width apart, matching the content width set in BuildMenu.
            page.transform.localPosition = new Vector3(pageIndex * Screen.width, 0f, 0f);
            GameObject pageContent = World.UiObj("Content", page);
            GameObject detailContainer = World.UiObj("DetailContainer", page);
            GameObject mainButton = World.UiObj("MainButton", pageContent);
            Image image = World.Add<Image>(pageContent);
            ScrollRecord record = World.Add<ScrollRecord>(page, "_playgroundName", PageNames[pageIndex], "_inAppProductId", PageProducts[pageIndex],
                "_scrollRectSnap", snap, "_content", pageContent, "_detailContainer", detailContainer, "_mainMenuScript", mainMenu,
                "_dynamicAlphaImages", World.ListOf(image), "_dynamicAlphaMin", 0.3f, "_buttonYLocator", World.UiObj("ButtonYLocator", page),
                "_mainButtonTransform", (RectTransform)mainButton.transform, "_progressLerpTimeFactor", 8f);
            World.Add<Button>(mainButton).onClick.AddListener(record.ProcessAction);

            GameObject detail = World.UiObj("Detail", detailContainer);
            GameObject detailContent = World.UiObj("Content", detail);
            World.Animate(detail, Animations.Panel);
            ScrollRecordDetail recordDetail = World.Add<ScrollRecordDetail>(detail, "_owner", record, "_contentTransform", (RectTransform)detailContent.transform,
                "_mainMenuScript", mainMenu);
            // The record and its detail refer to each other. The detail takes the record when
            // created, so the record gets the detail afterwards.
            World.Set(record, "_recordDetail", recordDetail);
            World.Add<Button>(World.UiObj("BackButton", detailContent)).onClick.AddListener(recordDetail.ProcessBackButton);
            // The tutorial page gets one level button and the others six. A level button only gets
            // a LevelChain, with its level number, on non-tutorial pages.
            for (int id = 1; id <= (tutorial ? 1 : 6); id++)
            {
                GameObject button = World.UiObj("LevelButton_ID_" + id, detailContent);
                World.Add<Button>(button);
                if (!tutorial)
                {
                    World.UiObj("LevelChainImage", button);
                    World.Add<LevelChain>(button, "_levelNumber", pageIndex * 6 + id, "_levelsList", levels);
                }
            }
        }

        // The title over the pages: a background and a title per page (the first page's shown), the lock chain with the
        // price and the buy button of a paid page (hidden until a page asks for them).
        private static TitleCtrl Title(GameObject panel, Canvas canvas, ScrollRectSnap snap)
        {
            GameObject title = World.UiObj("Title", panel);
            GameObject backgrounds = World.UiObj("Backgrounds", title);
            GameObject titles = World.UiObj("Titles", title);
            for (int i = 0; i < PageNames.Length; i++)
            {
                // Only the first page's background and title start active.
                World.UiObj("Bg_" + i, backgrounds).SetActive(i == 0);
                World.UiObj("Title_" + i, titles).SetActive(i == 0);
            }
            // The lock chain, the purchasing break and the buy button start inactive.
            GameObject chain = World.Inactive(World.UiObj("Chain", title));
            GameObject lockChain = World.UiObj("LockChain", chain);
            World.Animate(lockChain, Animations.LockChain);
            GameObject purchasing = World.Inactive(World.UiObj("PurchasingBreak", title));
            World.Add<Image>(purchasing);
            GameObject buyButton = World.Inactive(World.UiObj("BuyButton", title));
            TitleCtrl titleCtrl = World.Add<TitleCtrl>(title, "_scrollRectSnap", snap, "_showTrans", World.UiObj("Show", title).transform,
                "_hideTrans", World.UiObj("Hide", title).transform, "_titleObj", World.UiObj("TitleText", title), "_backgroundsContainer", backgrounds,
                "_titlesContainer", titles, "_chainRectTransform", (RectTransform)chain.transform, "_uiCanvas", canvas,
                "_buyBuyttonLocatorObj", World.UiObj("BuyButtonLocator", title), "_buyButtonObj", buyButton,
                "_abstractPurchasingBreakButtonObj", purchasing, "_priceText", World.Add<Text>(World.UiObj("Price", chain)),
                "_lockChainCtrl", World.Add<LockChainCtrl>(lockChain, "_coreParticles", World.Particles("Particles", lockChain)));
            World.Add<Button>(buyButton).onClick.AddListener(titleCtrl.PurchaseActualProduct);
            return titleCtrl;
        }

        // A message panel answering SHOW_MESSAGE_PANEL for its handler id (0 menu, 1 customization), with its close button.
        public static MessagePanel MessagePanel(GameObject parent, int handlerId)
        {
            GameObject go = World.UiObj("MessagePanel", parent);
            World.Animate(go, Animations.Dialog);
            MessagePanel panel = World.Add<MessagePanel>(go, "_handlerId", handlerId, "_titleText", World.Add<Text>(World.UiObj("Title", go)),
                "_messageText", World.Add<Text>(World.UiObj("Message", go)));
            World.Add<Button>(World.UiObj("CloseButton", go)).onClick.AddListener(panel.ProcessCloseButton);
            return panel;
        }

        // The info button and its panel (the studio's web, a mail to support, the thanks page); the panel hides itself
        // at start and deactivates when its hide clip ends.
        private static void Info(GameObject panel, GameObject dots)
        {
            // Builds the info button and its panel and wires each button to its handler on
            // InfoPanel.
            GameObject infoButton = World.UiObj("InfoButton", panel);
            GameObject info = World.UiObj("InfoPanel", panel);
            RuntimeAnimatorController animator = new RuntimeAnimatorController("InfoPanel");
            animator.AddState("Idle");
            // Show lasts 0.3 and moves on to Shown. Hide lasts 0.3, moves on to Idle, and fires
            // HideAnimationFinished at 0.3, the clip's end.
            animator.AddState("Show", 0.3f, "Shown");
            animator.AddState("Shown");
            animator.AddState("Hide", 0.3f, "Idle").Event(0.3f, "HideAnimationFinished");
            World.Animate(info, animator);
            GameObject restore = World.UiObj("RestoreButton", info);
            InfoPanel infoPanel = World.Add<InfoPanel>(info, "_showButtonObj", infoButton, "_scrollDotsObj", dots,
                "_connectingButton", World.Inactive(World.UiObj("Connecting", info)), "_restorePurchasesBtn", World.Add<Button>(restore));
            World.Add<Button>(infoButton).onClick.AddListener(infoPanel.ProcessInfoButton);
            World.Add<Button>(World.UiObj("CloseButton", info)).onClick.AddListener(infoPanel.ProcessCloseButton);
            World.Add<Button>(World.UiObj("WWWButton", info)).onClick.AddListener(infoPanel.ProcessWWWButton);
            World.Add<Button>(World.UiObj("ContactUsButton", info)).onClick.AddListener(infoPanel.ProcessContacUsButton);
            World.Add<Button>(World.UiObj("ThanksButton", info)).onClick.AddListener(infoPanel.ProcessSpecialThnxButton);
            // The restore Button was added when building InfoPanel, so here it is fetched.
            restore.GetComponent<Button>().onClick.AddListener(infoPanel.RestoreCompletedTransactionsButton);
        }

        // The promo panel: out of sight until its Start clip plays, after as many menu starts as the panel counts.
        private static void Jenny(GameObject panel)
        {
            // Builds the promo panel with its four animator states and its single button.
            GameObject jenny = World.UiObj("JennyPanel", panel);
            RuntimeAnimatorController animator = new RuntimeAnimatorController("JennyPanel");
            animator.AddState("Hidden");
            // Start lasts 0.5 before Shown, and Reset lasts 0.3 before Hidden.
            animator.AddState("Start", 0.5f, "Shown");
            animator.AddState("Shown");
            animator.AddState("Reset", 0.3f, "Hidden");
            World.Animate(jenny, animator);
            // The panel counts two ignored menu starts.
            JennyPanelCtrl ctrl = World.Add<JennyPanelCtrl>(jenny, "_ignoredStartsCount", 2);
            World.Add<Button>(World.UiObj("Button", jenny)).onClick.AddListener(ctrl.ProscessButton);
        }

        // The tutorial: a level scene with Config.IsTutorial, the older EnergyPanel (it hears the tutorial's
        // SHOW_ENERGY_BAR) and the how-to-play segments on a strip of their own above the island: three tiles each, a
        // bomb (segments 0 and 2), knights (1 to 3); segments 2 and 3 run the energy bar and the clock. The knights
        // stay inactive until their segment shows them, so the game's start leaves them alone.
        public static readonly int[] SegmentKnights = { 0, 1, 1, 2, 0 };
        /// <summary>
        /// Indexed by stage like SegmentKnights, so both arrays must keep the five entries of the
        /// stages array in BuildTutorial.
        /// </summary>
        public static readonly bool[] SegmentEnergy = { false, false, true, true, false };

        /// <summary>
        /// Builds a full level first, then reaches Config, GameController and the canvas by the
        /// names LevelScene gave them.
        /// </summary>
        public static void BuildTutorial()
        {
            LevelScene.Build();
            World.Set(GameObject.Find("Config").GetComponent<Config>(), "_isTutorial", true);
            GameController controller = GameObject.Find("GameController").GetComponent<GameController>();
            GameObject canvas = GameObject.Find("UI/Canvas");

            GameObject energy = World.UiObj("EnergyPanel", canvas);
            RuntimeAnimatorController energyAnimator = new RuntimeAnimatorController("EnergyPanel");
            energyAnimator.AddState("Hidden");
            // Both events fire at 0.3, the end of their 0.3-long clips.
            energyAnimator.AddState("Show", 0.3f, "Shown").Event(0.3f, "OnShowCompleted");
            energyAnimator.AddState("Shown");
            energyAnimator.AddState("Hide", 0.3f, "Hidden").Event(0.3f, "OnHideCompleted");
            List<GameObject> slots = new List<GameObject>();
            for (int i = 0; i < 3; i++)
            {
                GameObject slot = World.UiObj("Slot", energy);
                World.Add<Image>(World.UiObj("Fill", slot));
                World.Particles("Particle", World.UiObj("Particles", slot));
                slots.Add(slot);
            }
            // The older panel has three slots, each with a fill image and particles, and starts
            // hidden.
            World.Add<EnergyPanel>(energy, "_animator", World.Animate(energy, energyAnimator), "_timeFilledImage", World.Add<Image>(World.UiObj("Time", energy)),
                "_slotsObjects", slots, "_startingState", EnergyPanel.State.HIDE);

            GameObject howTo = World.Obj("HowToPlay", null);
            // The strip sits at z 6.5, past player 1's castle at z 5.2.
            GameObject container = World.Obj("TutorialHexagons", howTo, new Vector3(0f, 0f, 6.5f));
            GameObject pieces = World.Obj("Pieces", howTo);
            List<HowToPlay> segments = new List<HowToPlay>();
            List<GameObject> knights = new List<GameObject>();
            List<GameObject> bombs = new List<GameObject>();
            System.Type[] stages = { typeof(HowToStage_0), typeof(HowToStage_1), typeof(HowToStage_2), typeof(HowToStage_3), typeof(HowToStage_4) };
            for (int s = 0; s < stages.Length; s++)
            {
                List<Playground.Hexagons.Hexagon> hexagons = new List<Playground.Hexagons.Hexagon>();
                for (int i = 0; i < 3; i++)
                {
                    GameObject hex = Prefabs.MakeHexagon(Playground.Hexagons.Hexagon.HexagonType.NORMAL, container, "Segment_" + s + "_Hex_" + i, false, -1);
                    // Every segment puts its three tiles at local x -1, 0 and 1, so the strip
                    // holds five overlapping sets of tiles.
                    hex.transform.localPosition = new Vector3(i - 1f, 0f, 0f);
                    hexagons.Add(hex.GetComponent<Playground.Hexagons.Hexagon>());
                }
                GameObject segment = World.Obj("HowToStage_" + s, howTo);
                // Each stage type must derive from HowToPlay for this cast. The stage gets its id,
                // its three tiles and its energy flag.
                HowToPlay stage = (HowToPlay)segment.AddComponent(stages[s]);
                World.Set(stage, "_gameController", controller);
                World.Set(stage, "_id", s);
                World.Set(stage, "_hexagons", hexagons);
                World.Set(stage, "_energyBarEnabled", SegmentEnergy[s]);
                segments.Add(stage);
                for (int k = 0; k < SegmentKnights[s]; k++)
                {
                    // The knight index doubles as the player id and picks the tile. With at most
                    // two knights per segment, they stand on tiles 0 and 1 as players 0 and 1.
                    GameObject knight = World.Inactive(Prefabs.MakeCharacter("HowToKnight_" + s + "_" + k, k, pieces));
                    knight.transform.position = hexagons[k].transform.position;
                    Units.Characters.Character character = knight.GetComponent<Units.Characters.Character>();
                    World.Set(character, "_dockHexagon", hexagons[k]);
                    World.Set(character, "_runFromCastleAfterModelChange", true);
                    // The game's start hands its controller to the characters there at the start; these join later.
                    character.SetGameController(controller);
                    character.HowToPlayStageId = s;
                    knights.Add(knight);
                }
                // True only for segments 0 and 2. Their player 0 bomb takes tile 2, clear of the
                // knights.
                if (s % 2 == 0 && s < 4)
                {
                    GameObject bomb = Prefabs.MakeBomb(0, pieces);
                    bomb.name = "HowToBomb_" + s;
                    bomb.transform.position = hexagons[2].transform.position;
                    bomb.GetComponent<Units.Collectables.Bomb>().HowToPlayStageId = s;
                    bombs.Add(bomb);
                }
            }
            HowToCtrl howToCtrl = World.Add<HowToCtrl>(howTo, "_howToSegments", segments, "_charactersObjects", knights, "_bombsObjects", bombs,
                "_hexagonsContainer", container);

            GameObject ui = World.UiObj("HowToPlayUI", canvas);
            GameObject pageDots = World.UiObj("PageDots", ui);
            List<GameObject> dots = new List<GameObject>();
            // One page dot per stage, in stage order.
            for (int s = 0; s < stages.Length; s++)
            {
                dots.Add(World.UiObj("Dot_" + s, pageDots));
            }
            HowToPlayUICtrl uiCtrl = World.Add<HowToPlayUICtrl>(ui, "_howToCtrl", howToCtrl, "_pagesDotsCtrl", World.Add<PagesDotsCtrl>(pageDots, "_dots", dots));
            World.Add<Button>(World.UiObj("NextButton", ui)).onClick.AddListener(uiCtrl.MoveToNextSegment);
            World.Add<Button>(World.UiObj("PreviousButton", ui)).onClick.AddListener(uiCtrl.MoveToPreviousSegment);
        }
    }
}
