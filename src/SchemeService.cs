/*
 * Answers research and scheme questions for ships from the player's scheme data and the blueprint
 * database. A ship counts as researched when its id appears in the unlocked list, and a mod counts
 * as researched only when the mod's bit is set in that entry's mask. Scheme counts default to zero
 * when no entry exists. Scheme value is priced through the exchange service, and selling is sent
 * to the server as a request.
 */
using System.Linq;
using Data;
using Data.Purchases;
using Extensions;
using Server.Request;
using UI.Popup;
using Zenject;
using Blueprint = Data.Blueprint;

public class SchemeService
{
    private readonly BlueprintDatabase _blueprintDatabase;
    private readonly PlayerData _player;
    private readonly ExchangeService _exchangeService;
    private readonly ServerManager _serverManager;

    public SchemeService(BlueprintDatabase blueprintDatabase, PlayerData player, ExchangeService exchangeService, ServerManager serverManager)
    {
        _blueprintDatabase = blueprintDatabase;
        _player = player;
        _exchangeService = exchangeService;
        _serverManager = serverManager;
    }

    private bool IsResearched(string shipId)
    {
        var unlockedShips = _player.ShipSchemes.UnlockedShips;
		return unlockedShips.Any(x => x.ShipId == shipId);
    }
	
	public bool IsFreeOrResearched(Ship ship)
	{
		// A scheme cost of zero counts as available without research.
		return ship.Blueprint.SchemeCost == 0 || IsResearched(ship.BlueprintId);
    }

    public long GetSchemeCount(string shipId)
    {
        var schemes = _player.ShipSchemes.Schemes;
        return schemes.FirstOrDefault(x => x.Id == shipId)?.Count ?? 0;
    }

    public long GetSchemeCount(Ship ship)
    {
        return GetSchemeCount(ship.BlueprintId);
    }

    public SchemeResearchState GetShipResearchState(string shipId)
    {
        return GetShipResearchState(_blueprintDatabase.GetBlueprint(shipId));
    }

    /// <summary>
    /// The blueprint's name serves as the ship id for both the scheme count and the unlock lookup.
    /// </summary>
    public SchemeResearchState GetShipResearchState(Blueprint blueprint)
    {
        var shipId = blueprint.name;
        var schemes = _player.ShipSchemes;
        var playerShipScheme = schemes.Schemes.FirstOrDefault(x => x.Id == shipId)?.Count ?? 0;
        var isResearched = schemes.UnlockedShips.Any(x => x.ShipId == shipId);
        var schemeShipCost = blueprint.SchemeCost;

        return new SchemeResearchState(isResearched, playerShipScheme, schemeShipCost);
    }

    public SchemeResearchState GetShipModResearchState(Blueprint blueprint, int modIndex)
    {
        var shipId = blueprint.name;
        var schemes = _player.ShipSchemes;
        var playerShipScheme = schemes.Schemes.FirstOrDefault(x => x.Id == shipId)?.Count ?? 0;
        // The ship must be unlocked and the mod index bit must be set in the same entry's mask.
        var isResearched = schemes.UnlockedShips.Any(x => x.ShipId == shipId && x.ModMask.HasBit(modIndex));
        var mod = blueprint.Mods[modIndex];

        return new SchemeResearchState(isResearched, playerShipScheme, mod.SchemeCost);
    }

    /// <summary>
    /// The count is treated as a hard amount: with pack Price 10 and Value 1000, 3 schemes cost 300
    /// soft, with a minimum of 1.
    /// </summary>
    public long GetSchemesCost(int count)
    {
        return _exchangeService.ConvertHardToSoft(count);
    }

    public void SellAllSchemes(string id)
    {
        _serverManager.Send(new SellShipSchemesRequest(id));
    }

    public bool IsThereSchemesToSell()
    {
        // True if any entry holds at least one scheme. Entries with a count of zero are ignored.
        return _player.ShipSchemes.Schemes.Any(s => s.Count > 0);
    }
}
