/*
 * Collects battle statistics for the replay string. The constructor starts listening for destroyed
 * modules: player module losses are counted, while enemy kills add both a module count and the
 * module's cell area. SetStartValues stores the opening totals; GameEnd stores the result and the
 * destroyed-slot ratio. Listeners must be detached by the owner.
 */
using Data.Modules;
using Newtonsoft.Json;
using ShipBuilding.Modules;

public class BattleRecorder
{
    readonly RecordData _data = new();

    public BattleRecorder()
    {
        EventManager.Attach<ModuleDestroyedEvent>(OnModuleDestroyed);
    }

    public void DetachEventListeners()
    {
        EventManager.Detach<ModuleDestroyedEvent>(OnModuleDestroyed);
    }

    void OnModuleDestroyed(ModuleDestroyedEvent e)
    {
        if (e.module.Ship.Side == BattleManager.FriendSide)
            _data.modulesLost++;
        else
        {
            var size = e.module.GetSize().x * e.module.GetSize().y;
            _data.slotsDestroyed += size;
            _data.modulesKilled++;
        }
    }

    public void GameEnd(bool result)
    {
        _data.result = result;
        // Ratio of destroyed enemy slots to the enemy total from SetStartValues.
        _data.dr = _data.slotsDestroyed / _data.tp;
    }

    public string GetReplay()
    {
        return Serializer.CustomSerializer.Serialize(_data, Formatting.None, true);
    }

    public void SetStartValues(float pDPS, float eDPS, float pSpeed, float eSpeed, long pMass, long eMass, long pHp, long eHp, int tp)
    {
        _data.playerDPS = pDPS;
        _data.enemyDPS = eDPS;
        _data.enemySpeed = eSpeed;
        _data.playerSpeed = pSpeed;
        _data.playerMass = pMass;
        _data.enemyMass = eMass;
        _data.playerHP = pHp;
        _data.enemyHP = eHp;
        _data.tp = tp;
    }
}
