// Scene 0 (splash, music) and scene 1 (main menu: the free playground page with its level buttons, a page sold in
// the store, the page detail panel, title with its buy button, the all-playgrounds offer, message panel, dots,
// clouds), built as the scene files would hold them.
using Common;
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
            World.Add<SplashCtrl>(World.Obj("Splash", null), "_duration", 1.0f);
            GameObject music = World.Obj("Music", null);
            AudioSource source = World.Add<AudioSource>(music);
            source.playOnAwake = false;
            source.loop = true;
            World.Add<MusicCtrl>(music, "_soundClip", new AudioClip("Music", 120f), "_audioSource", source);
            World.Add<RunMusic>(music);
        }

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

            GameObject scrollView = World.UiObj("ScrollView", panel);
            GameObject content = World.UiObj("Content", scrollView);
            ScrollRect scrollRect = World.Add<ScrollRect>(scrollView);
            scrollRect.content = (RectTransform)content.transform;
            ScrollRectSnap snap = World.Add<ScrollRectSnap>(scrollView, "_content", content);

            GameObject dots = World.UiObj("ScrollDots", panel);
            World.Add<ScrollDotsCtrl>(dots, "_dots", World.ListOf(World.UiObj("Dot_PageID_0", dots), World.UiObj("Dot_PageID_1", dots)), "_scrollRectSnap", snap);
            World.UiObj("RecordDetailContainer", World.UiObj("RecordDetailPanel", panel));

            GameObject clouds = World.UiObj("Clouds", canvasObj);
            CloudsUICtrl cloudsCtrl = World.Add<CloudsUICtrl>(clouds, "_animator", World.Animate(clouds, Animations.Clouds));

            GameObject adButton = World.UiObj("AdvertisementButton", panel);
            MainMenu mainMenu = World.Add<MainMenu>(World.UiObj("MainMenu", panel), "_canvas", canvas, "_cloudsUI", cloudsCtrl,
                "_scrollRectSnap", snap, "_advertisementButton", World.Add<Button>(adButton));

            Page(content, 0, snap, mainMenu, levels, "FREE", 6);
            // A page sold in the store, one screen to the right (its levels are left out).
            Page(content, 1, snap, mainMenu, levels, "Playground_GreenIsland_3", 0).transform.localPosition = new Vector3(Screen.width, 0f, 0f);
            TitleCtrl title = Title(panel, canvas, snap);
            MessagePanel(canvasObj, 0);

            // The all-playgrounds offer: the bundle price against the summed single prices.
            GameObject offer = World.UiObj("SpecialOffer", panel);
            GameObject offerButton = World.UiObj("BuyAllButton", offer);
            World.Add<Button>(offerButton).onClick.AddListener(title.PurchaseAllPlaygrounds);
            World.Add<PlaygroundsSpecialOfferCtrl>(offer, "_buttonContainer", offerButton, "_specialPriceText", World.Add<Text>(World.UiObj("SpecialPrice", offerButton)),
                "_originalPriceText", World.Add<Text>(World.UiObj("OriginalPrice", offerButton)));
        }

        // A playground page: its main button opens the detail panel holding the six level buttons.
        private static GameObject Page(GameObject content, int pageIndex, ScrollRectSnap snap, MainMenu mainMenu, LevelsList levels, string productId,
            int levelsCount)
        {
            GameObject page = World.UiObj("Page_" + pageIndex, content);
            GameObject pageContent = World.UiObj("Content", page);
            GameObject detailContainer = World.UiObj("DetailContainer", page);
            GameObject mainButton = World.UiObj("MainButton", pageContent);
            Image image = World.Add<Image>(pageContent);
            ScrollRecord record = World.Add<ScrollRecord>(page, "_playgroundName", "Green Island", "_inAppProductId", productId, "_scrollRectSnap", snap,
                "_content", pageContent, "_detailContainer", detailContainer, "_mainMenuScript", mainMenu, "_dynamicAlphaImages", World.ListOf(image),
                "_dynamicAlphaMin", 0.3f, "_buttonYLocator", World.UiObj("ButtonYLocator", page), "_mainButtonTransform", (RectTransform)mainButton.transform);
            World.Add<Button>(mainButton).onClick.AddListener(record.ProcessAction);

            GameObject detail = World.UiObj("Detail", detailContainer);
            GameObject detailContent = World.UiObj("Content", detail);
            World.Animate(detail, Animations.Panel);
            ScrollRecordDetail recordDetail = World.Add<ScrollRecordDetail>(detail, "_owner", record, "_contentTransform", (RectTransform)detailContent.transform,
                "_mainMenuScript", mainMenu);
            World.Set(record, "_recordDetail", recordDetail);
            World.Add<Button>(World.UiObj("BackButton", detailContent)).onClick.AddListener(recordDetail.ProcessBackButton);
            for (int id = 1; id <= levelsCount; id++)
            {
                GameObject button = World.UiObj("LevelButton_ID_" + id, detailContent);
                World.Add<Button>(button);
                World.UiObj("LevelChainImage", button);
                World.Add<LevelChain>(button, "_levelNumber", pageIndex * 6 + id, "_levelsList", levels);
            }
            return page;
        }

        private static TitleCtrl Title(GameObject panel, Canvas canvas, ScrollRectSnap snap)
        {
            GameObject title = World.UiObj("Title", panel);
            GameObject backgrounds = World.UiObj("Backgrounds", title);
            World.UiObj("Bg_0", backgrounds);
            World.UiObj("Bg_1", backgrounds);
            GameObject titles = World.UiObj("Titles", title);
            World.UiObj("Title_0", titles);
            World.UiObj("Title_1", titles);
            GameObject chain = World.UiObj("Chain", title);
            GameObject lockChain = World.UiObj("LockChain", chain);
            World.Animate(lockChain, Animations.LockChain);
            GameObject purchasing = World.Inactive(World.UiObj("PurchasingBreak", title));
            World.Add<Image>(purchasing);
            GameObject buyButton = World.UiObj("BuyButton", title);
            TitleCtrl titleCtrl = World.Add<TitleCtrl>(title, "_scrollRectSnap", snap, "_showTrans", World.UiObj("Show", title).transform,
                "_hideTrans", World.UiObj("Hide", title).transform, "_titleObj", World.UiObj("TitleText", title), "_backgroundsContainer", backgrounds,
                "_titlesContainer", titles, "_chainRectTransform", (RectTransform)chain.transform, "_uiCanvas", canvas,
                "_buyBuyttonLocatorObj", World.UiObj("BuyButtonLocator", title), "_buyButtonObj", buyButton,
                "_abstractPurchasingBreakButtonObj", purchasing, "_priceText", World.Add<Text>(World.UiObj("Price", title)),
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
    }
}
