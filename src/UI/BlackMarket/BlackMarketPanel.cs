/*
 * Lists the black market modules the player has not unlocked, sorted by required level, and
 * decides which of them can be bought with hard currency. Panels are pooled and reused by index,
 * and each unlock reported by a panel rebuilds the whole list. Escape or Quit changes the scene to
 * the player menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;
using ShipBuilding.Modules;
using Zenject;

namespace UI.BlackMarket
{
    public class BlackMarketPanel : MonoBehaviour, IEscapeHandler
    {
        /// <summary>
        /// How many modules past the last level-reachable one are offered for hard currency.
        /// </summary>
        [SerializeField] private int _itemsForHardBuy = 2;
        [SerializeField] private ItemPanel _itemPanelPrefab;
        [SerializeField] private Transform _itemsList;

        private readonly List<ItemPanel> _itemPanels = new List<ItemPanel>();
        [Inject] DiContainer _instantiator;
        [Inject] private PlayerData _playerData;

        public void Quit()
        {
            Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu);
        }

        #region IEscapeHandler
        bool IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

        public bool OnEscapePressed()
        {
            Quit();
            return true;
        }
        #endregion

        private void Start()
        {
            Refresh();
        }

        private void Refresh()
        {
            List<string> unlockedList = _playerData.GetFakeTechUnlocks();
            
            // Modules whose names are in the list from GetFakeTechUnlocks are left out.
            var sortedModules = CustomScriptableObject<ModuleDatabase>.Instance.Values
                .Where(x => x.Visible == ModuleVisibility.BlackMarket && !unlockedList.Contains(x.name))
                .OrderBy(x => x.RequiredPlayerLevel)
                .ToList();

            //Нельзя использовать FirstOrDefault(x => x.RequiredPlayerLevel > _playerData.PlayerLevel): 
            // если исследованы 2 первые технологии, но не исследована 3я, то платные технологии на 4ом уровне не отображаются. 
            Module lastPreviouslyBoughtItem = sortedModules.LastOrDefault(x => x.RequiredPlayerLevel <= _playerData.PlayerLevel);
            
            int hardItemsCount = 0;
            
            // With no module at or below the player's level, hard availability starts from the
            // first module.
            bool allPreviousAlreadyBought = lastPreviouslyBoughtItem == null;

            // Pooled panels beyond the current module count stay hidden.
            _itemPanels.ForEach(x => x.gameObject.SetActive(false));

            for (var i = 0; i < sortedModules.Count; i++)
            {
                Module sortedModule = sortedModules[i];
                
                ItemPanel itemPanel;
                
                if (i < _itemPanels.Count)
                {
                    itemPanel = _itemPanels[i];
                }
                else
                {
                    itemPanel = CreateNewItem();
                    
                    _itemPanels.Add(itemPanel);
                }

                // Example: player level 5, modules at levels 3, 4, 6, 7 and 8, and two hard slots.
                // Level 4 is the last reachable module, so 6 and 7 get hard availability while 8
                // does not. The reachable 3 and 4 get false here and show a soft price in
                // ItemPanel instead.
                bool isAvailableByHardCost = allPreviousAlreadyBought && hardItemsCount < _itemsForHardBuy;
                
                itemPanel.Configure(sortedModule, isAvailableByHardCost);
                
                if (allPreviousAlreadyBought)
                {
                    hardItemsCount++;
                }
                
                if (sortedModule == lastPreviouslyBoughtItem)
                {
                    allPreviousAlreadyBought = true;
                }
                
                itemPanel.gameObject.SetActive(true);
            }
        }

        private ItemPanel CreateNewItem()
        {
            var itemPanel = _instantiator.InstantiatePrefabForComponent<ItemPanel>(_itemPanelPrefab);
            
            itemPanel.transform.SetParent(_itemsList, false);
            
            itemPanel.ModuleUnlocked += OnModuleUnlocked;
            
            return itemPanel;
        }

        private void OnModuleUnlocked()
        {
            Refresh();
        }
    }
}
