// Host (the engine's part): the economy's prefabs: the shop with its bundle buttons, the free bundle and the exchange button; the sale popups; the daily tasks; the galaxy models and the scanner's coordinates.
using System.Collections.Generic;
using System.Linq;
using Installers;
using UI.Buttons;
using UI.Controls;
using UI.Popup;
using UI.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Host
{
    public static partial class Assets
    {
        static partial void ConfigureEconomy(ProjectInstaller installer)
        {
            var manager = Placeholders.Get<PopupManager>(installer, "_popupManager");
            ReplacePopupPrefab(installer, ShopPopupPrefab);
            // Each pack's button is the pack itself.
            Placeholders.Set(PopupPrefab<ExchangePopup>(installer), "_buttonPrefab", Placeholders.Prefab<ExchangeButton>(name: "ExchangeButton",
                setup: b => Placeholders.Set(b, "_button", b.gameObject.AddComponent<Button>())));
            // The daily tasks: one task per quest number the tasks count (DailyTask.UpdateButtons).
            Placeholders.Set(manager, "_dailyActivitiesPopup", Placeholders.Prefab<DailyActivitiesPopup>(name: "DailyActivitiesPopup", setup: popup =>
            {
                foreach (var number in new[] { 1, 2, 3, 5, 6, 7 })
                {
                    Placeholders.Create<DailyTask>(popup.transform, name: "DailyTask" + number, setup: t => Placeholders.Set(t, "_dailyNumber", number));
                }
            }));
            // The galaxy models the coordinates' popups show (Resources "Galaxies/<iconId>"), one per
            // coordinates kind of the game data.
            var config = Newtonsoft.Json.Linq.JObject.Parse(Resources.Load<TextAsset>("newModuleConfig-2-0").text);
            foreach (var coordinates in config["galaxyExploration"]?["coords"] ?? new Newtonsoft.Json.Linq.JArray())
            {
                Resources.Register("Galaxies/" + coordinates["i"], Placeholders.Prefab<Transform>(name: "Galaxy_" + coordinates["i"]).gameObject);
            }
            // The scanner's coordinates: each a panel that a tap selects; the selected one's info panel opens its info.
            var scanner = PopupPrefab<GalaxyCoordinatesPopup>(installer);
            Placeholders.Get<GameObject>(scanner, "_coordinatesInfoPanel").AddComponent<Button>().onClick.AddPersistentListener(scanner, nameof(GalaxyCoordinatesPopup.OnCoordinatesInfoPanelClick));
            Placeholders.Set(scanner, "_coordinatesPanelPrefab", Placeholders.Prefab<UI.GalacticExploration.GalaxyCoordinatesPanel>(
                name: "CoordinatesPanel", setup: panel => panel.gameObject.AddComponent<Button>().onClick.AddPersistentListener(panel, nameof(UI.GalacticExploration.GalaxyCoordinatesPanel.OnClick))).gameObject);
            // The new coordinates' popup fades its OK button in through the button's canvas group.
            Placeholders.Get<Button>(PopupPrefab<NewGalaxyPopup>(installer), "_okButton").gameObject.AddComponent<CanvasGroup>();
            // The sale popups: the sale's value in the label's template, and the button that opens the shop.
            foreach (var (field, template) in new[] { ("_salePopup", "%SALE_VALUE%"), ("_antisalePopup", "%ANTI_SALE_VALUE%") })
            {
                Placeholders.Set(manager, field, Placeholders.Prefab<SalePopup>(name: "SalePopup", setup: popup =>
                {
                    Placeholders.Set(popup, "_valueText", Placeholders.Create<Text>(popup.transform, name: "_valueText", setup: t => t.text = template));
                    Scenes.Button(popup.transform, "OpenShop", popup, nameof(SalePopup.OpenShop));
                }));
            }
            // Purchase results are shown in every scene, so their monitor lives with the project context; so does
            // the sales' monitor, which hears the config applied at login and shows a sale on entering the menu.
            Placeholders.Create<Purchases.PurchasesMonitor>(installer.transform);
            Placeholders.Create<Monitors.SaleMonitor>(installer.transform);
        }

        /// <summary>
        /// The shop: one button per store product of the catalogue that the settings sell (each
        /// named by its product through its effect, e.g. "usd4"), the free bundle, the exchange
        /// and scheme-selling buttons, and the sale button last.
        /// </summary>
        private static ShopPopup ShopPopupPrefab() => Placeholders.Prefab<ShopPopup>(setup: shop =>
        {
            var panel = new GameObject("_shopButtonsPanel").AddComponent<RectTransform>();
            panel.SetParent(shop.transform, false);
            var free = Placeholders.Create<FreeBundleButton>(panel, name: "FreeBundleButton");
            new GameObject("SaleButton").transform.SetParent(panel, false);
            Placeholders.Set(shop, "_shopButtonsPanel", panel);
            Placeholders.Set(shop, "_moveToEndOfList", new List<Transform> { free.transform });
            Placeholders.Set(shop, "_shopButtonPrefab", Placeholders.Prefab<ShopButton>(name: "ShopButton",
                setup: b =>
                {
                    // The shop's buttons get their bundle from the shop, not a default of their own.
                    Placeholders.Set(b, "_defaultBundleId", "");
                    b.GetComponent<Button>().onClick.AddPersistentListener(b, nameof(ShopButton.OnButton));
                }));
            Placeholders.Set(shop, "_openExchangeButton", Placeholders.Prefab<OpenExchangeButton>(name: "OpenExchangeButton",
                setup: b => Placeholders.Set(b, "_button", b.gameObject.AddComponent<Button>())));
            Placeholders.Set(shop, "_openSellSchemesButton", Placeholders.Prefab<OpenSellSchemesButton>(name: "OpenSellSchemesButton",
                setup: b => Placeholders.Set(b, "_button", b.gameObject.AddComponent<Button>())));
            Placeholders.Set(shop, "_bundleGraphics", ProductCatalog.LoadDefaultCatalog().allProducts
                .Where(p => p.id.Contains(".usd") && !p.id.EndsWith("sale"))
                .Select(p => new ShopPopup.BandleGraphic
                {
                    BundleId = p.id,
                    Picture = Placeholders.BlankSprite,
                    Effect = Placeholders.Prefab<RectTransform>(name: p.id.Substring(p.id.LastIndexOf('.') + 1)),
                })
                .ToList());
        });
    }
}
