/*
 * Covers soft-currency shortfalls with hard currency and decides whether a purchase callback runs
 * directly or goes through a popup. The exchange-settings pack flagged as ratio provider supplies
 * the rate that both conversions read. TryGetPriceSoft and ExchangeHardForSoft split a cost into
 * the soft the player holds plus hard for the rest. TryBuyForSoft and TryBuy use those splits to
 * either invoke the purchase callback or hand it to the not-enough-soft popup. Exchange data
 * arrives as JSON or an object and is stored on the player data, and pack purchases are sent to
 * the server.
 */
using Data;
using Data.Purchases;
using Extensions;
using Serializer;
using Server.Request;
using System;
using System.Linq;
using UI.Popup;
using Zenject;

public class ExchangeService
{
    [Inject] private readonly Settings _settings;
    [Inject] private readonly PlayerData _player;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly ServerManager _serverManager;

    public bool IsExchangeAllowed => _player.PlayerLevel >= _settings.ExchangeSettings.MinLevel;

    /// <summary>
    /// Returns the hard amount needed to cover a soft shortfall, using integer division and a floor
    /// of 1. With pack Price 10 and Value 1000, a shortfall of 250 gives 2500 / 1000 = 2, and a
    /// shortfall of 50 gives 0, which is raised to 1.
    /// </summary>
    private long GetHardToSoftConversion(long requiredSoft)
    {
        var ratioProvider = _settings.ExchangeSettings.Packs.First(x => x.RatioProvider);
        return Math.Max(1, requiredSoft * ratioProvider.Price / ratioProvider.Value);
    }

    /// <summary>
    /// Inverse direction: with Price 10 and Value 1000, 3 hard gives 3 * 1000 / 10 = 300 soft, and
    /// the result is never below 1.
    /// </summary>
    public long ConvertHardToSoft(long hard)
    {
        var ratioProvider = _settings.ExchangeSettings.Packs.First(x => x.RatioProvider);
        return Math.Max(1, hard * ratioProvider.Value / ratioProvider.Price);
    }

    /// <summary>
    /// Returns true when soft alone or soft plus the player's hard covers the cost. In both success
    /// branches the soft part equals what the player can pay from soft: for a cost of 500 with 300
    /// soft, the price is 300 soft plus the hard for 200. On failure the price still carries the
    /// needed hard so the popup can show it.
    /// </summary>
    public bool TryGetPriceSoft(long fullSoftPrice, out Price price)
    {
        var requiredSoft = fullSoftPrice - _player.SoftCurrency;
        if (requiredSoft <= 0)
        {
            price = new Price(fullSoftPrice, 0);
            return true;
        }

        var requiredHard = GetHardToSoftConversion(requiredSoft);
        if (requiredHard <= _player.HardCurrency)
        {
            price = new Price(fullSoftPrice - requiredSoft, requiredHard);
            return true;
        }

        price = new Price(_player.SoftCurrency, requiredHard);
        return false;
    }

    public void TryBuyForSoft(int fullSoftPrice, Action<Price> purchaseAction)
    {
        if (_player.SoftCurrency >= fullSoftPrice)
        {
            purchaseAction?.Invoke(new Price(fullSoftPrice, 0));
            return;
        }

        if (TryGetPriceSoft(fullSoftPrice, out var exchangePrice))
        {
            _popupManager.ShowNotEnoughSoft(exchangePrice, purchaseAction);
        }
        else
        {
            // Hard is insufficient too, so confirming the popup leads to the not-enough-hard popup
            // instead of the purchase.
            _popupManager.ShowNotEnoughSoft(exchangePrice, price => _popupManager.ShowNotEnoughHard());
        }
    }

    public void TryBuy(Price price, Action<Price> purchaseAction)
    {
        if (_player.Chips < price.Chips || _player.GoldChips < price.GoldChips) 
            throw new NotImplementedException("Chips insufficiency processing not implemented!");

        if (_player.SoftCurrency < price.Soft)
        {
            // Chips and gold chips are carried over unchanged. Only soft is re-split into held
            // soft plus converted hard.
            var exchangePrice = ExchangeHardForSoft(price);
            // The check uses the combined hard of the original price and the conversion.
            if (_player.HardCurrency < exchangePrice.Hard)
                _popupManager.ShowNotEnoughSoft(exchangePrice, p => _popupManager.ShowNotEnoughHard());
            else
                _popupManager.ShowNotEnoughSoft(exchangePrice, purchaseAction);
        }
        else
        {
            if (_player.HardCurrency < price.Hard)
                _popupManager.ShowNotEnoughHard();
            else
                purchaseAction?.Invoke(price);
        }
    }

    public Price ExchangeHardForSoft(Price price)
    {
        var lacksSoft = price.Soft - _player.SoftCurrency;
        // No shortfall returns the same price unchanged, hard included.
        if (lacksSoft <= 0) return price;
        
        var convertedHard = GetHardToSoftConversion(lacksSoft);
        return new Price(_player.SoftCurrency, price.Hard + convertedHard, price.Chips, price.GoldChips);
    }

    public void UpdateData(string json)
    {
        // Null or empty JSON and null data leave the stored exchange data untouched.
        if (json.IsNullOrEmpty()) return;
        
        var data = CustomSerializer.Deserialize<ExchangeData>(json);
        UpdateData(data);
    }

    public void UpdateData(ExchangeData data)
    {
        if (data == null) return;

        _player.SetExchangeData(data);
    }

    public void BuyExchangePack(ExchangePackSettings packSettings, bool showLoadingPopup)
    {
        // Hard balance is checked here before any request is sent. On a shortfall, the
        // not-enough-hard popup's callback closes the exchange popup.
        if (_player.HardCurrency < packSettings.Price)
        {
            _popupManager.ShowNotEnoughHard(() => _popupManager.ClosePopup<ExchangePopup>());
            return;
        }
        
        _serverManager.Send(new BuyExchangePackRequest(packSettings.Id, showLoadingPopup));
    }
}
