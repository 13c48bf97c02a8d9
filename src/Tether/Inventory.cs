using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Tether
{
    // What the player owns: currency balances and item ids (balls bought with stars, IAP unlocks).
    // Kept in inventory.json under the persistent data path; every change is written at once.
    public class Inventory
    {
        public enum Currency
        {
            Stars
        }

        [Serializable]
        public class InventoryItem
        {
            public string itemID;
            public int cost;
        }

        // The file layout.
        private class SaveData
        {
            public Dictionary<string, int> currency = new Dictionary<string, int>();
            public List<string> owned = new List<string>();
        }

        private static Inventory _instance = null;

        // Loaded on first use.
        public static Inventory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Inventory();
                    _instance.load();
                }
                return _instance;
            }
        }

        private SaveData data = new SaveData();

        private string filename()
        {
            return Path.Combine(Application.persistentDataPath, "inventory.json");
        }

        private void load()
        {
            // No file, or an unreadable one, counts as an empty inventory.
            data = Tools.readJsonFile<SaveData>(filename()) ?? new SaveData();
            if (data.currency == null)
            {
                data.currency = new Dictionary<string, int>();
            }
            if (data.owned == null)
            {
                data.owned = new List<string>();
            }
        }

        public void save()
        {
            File.WriteAllText(filename(), JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public bool checkItemOwned(string itemID)
        {
            return itemID != null && data.owned.Contains(itemID);
        }

        public int getCurrency(Currency c)
        {
            int amount;
            return data.currency.TryGetValue(c.ToString(), out amount) ? amount : 0;
        }

        public void earn(Currency c, int amount)
        {
            if (amount == 0)
            {
                return;
            }
            // The balance never drops below zero.
            data.currency[c.ToString()] = Mathf.Max(0, getCurrency(c) + amount);
            save();
        }

        // Pays the item's cost and marks it owned. False (and nothing spent) when the balance is
        // short. An item already owned is not charged again.
        public bool buyItem(InventoryItem item, Currency c)
        {
            if (item == null || string.IsNullOrEmpty(item.itemID))
            {
                return false;
            }
            if (checkItemOwned(item.itemID))
            {
                return true;
            }
            int balance = getCurrency(c);
            if (balance < item.cost)
            {
                return false;
            }
            data.currency[c.ToString()] = balance - Mathf.Max(0, item.cost);
            data.owned.Add(item.itemID);
            save();
            return true;
        }

        // Marks the item owned at no cost (purchases, free defaults).
        public void grantItem(InventoryItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.itemID) || checkItemOwned(item.itemID))
            {
                return;
            }
            data.owned.Add(item.itemID);
            save();
        }

        // Forgets every owned item; currency balances stay.
        public void deleteAllItems()
        {
            data.owned.Clear();
            save();
        }

        public List<string> getOwnedItems()
        {
            return new List<string>(data.owned);
        }
    }
}
