/*
 * Binds every store button to a booster purchase through GameControl; Open shows the window and
 * then writes the coin pack amounts and the crystal count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;

namespace meldenex.ui.panels
{
    /// <summary>
    /// The booster store. Coin packs pay a multiple of the session cash, so their amounts are
    /// refreshed by UpdateAmounts.
    /// </summary>
    public class UIStore : UIWindow
    {
        public Button crystals2;
        public Button crystals24;
        public Button double4;
        public Button double24;
        public Button resetKeep;
        public Button instaUpgrade;
        public Button changeTile;
        public Button coins1;
        public Button coins2;
        public Button coins3;
        public TextMeshProUGUI coins1Amount;
        public TextMeshProUGUI coins2Amount;
        public TextMeshProUGUI coins3Amount;
        public TextMeshProUGUI crystals;
        public Button close;

        void Awake()
        {
            Bind(crystals2, BoosterType.TimeCrystals2);
            Bind(crystals24, BoosterType.TimeCrystals24);
            Bind(double4, BoosterType.DoubleProduction4);
            Bind(double24, BoosterType.DoubleProduction24);
            Bind(resetKeep, BoosterType.ResetKeep);
            Bind(instaUpgrade, BoosterType.InstaUpgrade);
            Bind(changeTile, BoosterType.ChangeTile);
            Bind(coins1, BoosterType.Coins1);
            Bind(coins2, BoosterType.Coins2);
            Bind(coins3, BoosterType.Coins3);
            close.onClick.AddListener(CloseWindow);
        }

        void Bind(Button button, BoosterType booster)
        {
            // Each call captures its own booster value, so every button buys the type it was bound
            // with.
            button.onClick.AddListener(() => GameControl.game.BuyBooster(booster));
        }

        public void Open()
        {
            OpenWindow();
            UpdateAmounts();
        }

        public void UpdateAmounts()
        {
            GameControl game = GameControl.game;
            // Does nothing before a game and map exist.
            if (game == null || game.map == null) return;
            double session = game.map.cashSession;
            // Multipliers are 1000, 2,000,000 and 3,000,000,000: with session cash 5 the packs
            // read 5,000, 10,000,000 and 15,000,000,000 before formatting.
            coins1Amount.text = Formater.FormatNumber(session * 1000, true);
            coins2Amount.text = Formater.FormatNumber(session * 2000 * 1000, true);
            coins3Amount.text = Formater.FormatNumber(session * 3000 * 1000 * 1000, true);
            // The crystal count is cast to int, dropping any fraction, and kept unchanged when
            // there is no game data.
            if (game.gameData != null) crystals.text = ((int)game.gameData.crystals).ToString();
        }
    }
}
