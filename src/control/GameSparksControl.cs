/*
 * Every server call goes out as a LogEventRequest, and its script data is read as soon as Send
 * returns. An error yields an empty GSData, so callers read each field with a default. LoadGame
 * fills the remote-save fields and hands control to GameControl.OnGameSparksLoaded, and SaveGame
 * reports back through GameControl.OnSaveRemote. Crystal packs are paid through the store; other
 * boosters cost time crystals at fixed prices, and the store panel opens when there are too few.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using meldenex.control.platforms;
using meldenex.data;
using meldenex.data.location;

namespace meldenex.control
{
    /// <summary>
    /// The game server connection: login, remote save and load, daily rewards, crystal purchases
    /// and analytics events. Every request answers before Send returns.
    /// </summary>
    public class GameSparksControl : MonoBehaviour
    {
        const string UpdatePlayerEvent = "UPDATE_PLAYER";
        const string ErrorEvent = "LOG_ERROR";

        // ProductionBoost has no price: ActivateBooster grants nothing for it, so it is not sold.
        static readonly Dictionary<BoosterType, int> CrystalPrices = new Dictionary<BoosterType, int>
        {
            { BoosterType.DoubleProduction4, 2 },
            { BoosterType.DoubleProduction24, 8 },
            { BoosterType.ResetKeep, 10 },
            { BoosterType.InstaReplenish, 1 },
            { BoosterType.InstaUpgrade, 2 },
            { BoosterType.ChangeTile, 1 },
            { BoosterType.Coins1, 1 },
            { BoosterType.Coins2, 5 },
            { BoosterType.Coins3, 20 },
            { BoosterType.SpecialPack1, 6 }
        };

        public DevicePlatform platform = new DevicePlatform();

        /// <summary>
        /// Filled by LoadGame. hasMapData is true only when the server reports data and the save
        /// string is non-empty.
        /// </summary>
        public bool hasMapData;
        public string mapData;
        public long playTime;
        public string coins;

        /// <summary>
        /// The callback must have run before request.Send returns. An error response leaves
        /// scriptData null, which becomes an empty GSData, so callers read from an empty object
        /// rather than from null.
        /// </summary>
        GSData Send(string eventKey, Dictionary<string, object> attributes = null)
        {
            LogEventRequest request = new LogEventRequest().SetEventKey(eventKey);
            if (attributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in attributes) request.SetEventAttribute(attribute.Key, attribute.Value);
            }
            GSData scriptData = null;
            request.Send(response =>
            {
                if (!response.HasErrors) scriptData = response.ScriptData;
            });
            return scriptData ?? new GSData(null);
        }

        public void LoadGame()
        {
            GSData data = Send(GameServer.LOAD_GAME);
            mapData = data.GetString("save");
            // A missing flag counts as false, and a true flag with an empty save string still
            // leaves hasMapData false.
            hasMapData = (data.GetBoolean("hasData") ?? false) && !string.IsNullOrEmpty(mapData);
            // A missing play time loads as 0.
            playTime = data.GetLong("playTime") ?? 0;
            coins = data.GetString("cash");
            GameControl.game.OnGameSparksLoaded();
        }

        public void SaveGame(string saveString, string cashText, long playSeconds, string version)
        {
            GSData data = Send(GameServer.SAVE_GAME, new Dictionary<string, object>
            {
                { "save", saveString }, { "cash", cashText }, { "playTime", playSeconds }, { "version", version }
            });
            // The server's message is passed on as read, even when it is missing.
            GameControl.game.OnSaveRemote(data.GetString("message"));
        }

        public void UpdatePlayer()
        {
            GameControl game = GameControl.game;
            Map current = game.map;
            Send(UpdatePlayerEvent, new Dictionary<string, object>
            {
                { "cash", current != null ? Formater.FormatNumber(current.cash, true) : string.Empty },
                { "playTime", game.gameData.PlaySeconds() },
                { "crystals", (int)game.gameData.crystals }
            });
        }

        public void LogEvent(string eventName, Dictionary<string, object> attributes = null)
        {
            Send(eventName, attributes);
        }

        public void LogError(string message, string stackTrace)
        {
            Send(ErrorEvent, new Dictionary<string, object> { { "message", message }, { "stackTrace", stackTrace } });
        }

        /// <summary>
        /// Without claim only shows the panel when today's reward is still due. A claim pays the
        /// slot UIDailyReward shows for that day: positions 2 and 5 one and two time crystals,
        /// position 7 ten cola, every other position the gold bonus.
        /// </summary>
        public void CheckDailyReward(bool claim)
        {
            GSData check = Send(GameServer.DAILY_CHECK);
            // A missing "due" counts as not due, so nothing is shown and nothing is claimed.
            if (!(check.GetBoolean("due") ?? false)) return;

            if (!claim)
            {
                // The day count goes to the panel so it can mark that position; a missing value
                // gives 0.
                GameControl.game.ShowDailyReward((int)(check.GetLong("days") ?? 0));
                return;
            }

            GameControl game = GameControl.game;
            // The payout follows the claim's answer, not the earlier check's. Day 5 activates
            // TimeCrystal twice, and day 7 adds 10 cola and saves directly. A missing value gives
            // day 0, which falls to the default.
            int day = (int)(Send(GameServer.DAILY_CLAIM).GetLong("days") ?? 0);
            switch (day)
            {
                case 2:
                    game.ActivateBooster(BoosterType.TimeCrystal);
                    break;
                case 5:
                    game.ActivateBooster(BoosterType.TimeCrystal);
                    game.ActivateBooster(BoosterType.TimeCrystal);
                    break;
                case 7:
                    game.gameData.cola += 10;
                    game.Save();
                    break;
                default:
                    game.ActivateBooster(BoosterType.CoinsAssist);
                    break;
            }
        }

        public void BuyItem(BoosterType booster)
        {
            GameControl game = GameControl.game;
            switch (booster)
            {
                // These packs are paid with real money. The product id is the enum name in lower
                // case, for example "timecrystals24", and the booster is granted only when the
                // store callback reports payment.
                case BoosterType.TimeCrystals2:
                case BoosterType.TimeCrystals24:
                case BoosterType.TimeCrystals100:
                    StoreService.Purchase(booster.ToString().ToLowerInvariant(), paid =>
                    {
                        if (paid) game.ActivateBooster(booster);
                    });
                    return;
            }

            int price;
            // Boosters without a price are ignored, including ProductionBoost, TimeCrystal and
            // CoinsAssist.
            if (!CrystalPrices.TryGetValue(booster, out price)) return;

            // The price is checked before anything is taken. With 8 crystals, DoubleProduction24
            // (price 8) is bought and leaves 0; with 7, the store opens instead.
            if (game.gameData.crystals >= price)
            {
                game.gameData.ReduceCrystals(price);
                game.ActivateBooster(booster);
            }
            else
            {
                game.uiGame.store.Open();
            }
        }
    }
}
