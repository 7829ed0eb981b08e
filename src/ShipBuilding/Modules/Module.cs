/*
 * Defines a ship module: stats held as ModuleParameter fields, health and damage handling in
 * battle, an explosion when destroyed, and helpers for scale, flip and an optional label canvas.
 * Subclasses add parameters by overriding GetListOfParameters. The Parameters property caches that
 * list, and SetModuleData, LoadModuleSettings and ExportModuleSettings walk it to push data and
 * settings into each parameter. In battle, StartBattle fills Health from MaxHealth, and Update
 * runs the virtual ModuleUpdate while the ship fights and the module is not held offline.
 * TakeDamage lowers Health, sends EventManager events and reports destruction to the Ship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Data;
using Data.Modules;
using UI.ModuleInfo.ParametersDataProviders;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using Effects;
using UnityEngine.UI;
using ShipBuilding;
using Modules;
using ModuleUpgradeSettings = Data.ModuleSettings.ModuleUpgradeSettings;
using ParameterType = Data.Modules.ModuleParameterType;

namespace ShipBuilding.Modules
{
  public class Module : DestryoableObject
  {
    public Module Parent => this._parentModule;
    /// <summary>
    /// Searched by ModuleLevel in GetUpgradeSettings; entries need not be sorted or contiguous.
    /// </summary>
    public List<ModuleUpgradeSettings> UpgradeSettingsList = new List<ModuleUpgradeSettings>();

    /// <summary>
    /// Falls back to 1 until SetModuleData assigns data.
    /// </summary>
    public int Level => ModuleData?.Level ?? 1;

    [SerializeField]
    string _moduleKey;

    [SerializeField]
    Module _parentModule;

    [SerializeField]
    int m_requiredPlayerLevel;

    [SerializeField]
    int m_techTreeIndex;

    [SerializeField]
    [EnumFlags]
    ModuleTypes m_type;

    [SerializeField]
    protected ModuleCategories m_category;

    [SerializeField]
    IntVector2 m_size;

    [SerializeField]
    Sprite m_icon;

    [SerializeField]
    ModuleVisibility _visible;

    [SerializeField]
    List<ModuleAddonDescription> _modDescription;

    [SerializeField]
    int m_cost;

    [SerializeField]
    int m_hardCost;

    [SerializeField]
    string m_name;

    [SerializeField]
    string m_description;

    [SerializeField]
    ModuleGeneralStats m_durabilityStat = ModuleGeneralStats.Off;

    [SerializeField]
    ModuleGeneralStats m_damageStat = ModuleGeneralStats.Off;

    [SerializeField]
    ModuleGeneralStats m_powerUseStat = ModuleGeneralStats.Off;

    [SerializeField]
    ModuleGeneralStats m_powerGenStat = ModuleGeneralStats.Off;

    [SerializeField]
    Effects.ParticleEffect m_internalExplosionPrefab;

    [SerializeField]
    ModuleStats m_weaponArmorStat;

    [SerializeField]
    ModuleStats m_weaponShieldStat;

    [SerializeField]
    ModuleStats m_defenseBallisticStat;

    [SerializeField]
    ModuleStats m_defenseMissileStat;

    [SerializeField]
    ModuleStats m_defenseEnergyStat;

    [SerializeField]
    ModuleParameter _armor = new ModuleParameter(ParameterType.Armor);

    [SerializeField]
    ModuleParameter _reflect = new ModuleParameter(ParameterType.Reflect);

    [SerializeField]
    ModuleParameter _powerUsage = new ModuleParameter(ParameterType.PowerUsage);

    [SerializeField]
    ModuleParameter _powerGeneration = new ModuleParameter(ParameterType.PowerGeneration);

    [SerializeField]
    ModuleParameter _mass = new ModuleParameter(ParameterType.Mass);

    [SerializeField]
    ModuleParameter _maxHealth = new ModuleParameter(ParameterType.MaxHealth);

    [SerializeField]
    ModuleParameter _explosionRadius = new ModuleParameter(ParameterType.ExplosionRadius);

    [SerializeField]
    ModuleParameter _explosionDamage = new ModuleParameter(ParameterType.ExplosionDamage);

    [SerializeField]
    string _modification = "";

    protected List<Ship> _enemies = new List<Ship>();

    public Ship Ship { get; set; }

    public float ExplosionRadius => _explosionRadius.Value;

    public float ExplosionDamage => _explosionDamage.Value;

    public float Reflect => _reflect.Value;

    public float Armor => _armor.Value;

    public float Mass => _mass.Value;

    public float Health { get; set; }

    /// <summary>
    /// The multiplier is read each time, so it must be set before StartBattle copies MaxHealth into
    /// Health; changing it later moves the half-health threshold but not the current Health.
    /// </summary>
    public float MaxHealth => _maxHealth.Value * HpAndDamageMultiplier;

    public float PowerUsage => _powerUsage.Value;

    public float PowerGeneration => _powerGeneration.Value;

    public ShipCell Cell { get; set; }

    public ModuleGeneralStats DurabilityStat => m_durabilityStat;

    public ModuleGeneralStats DamageStat => m_damageStat;

    public ModuleGeneralStats PowerUseStat => m_powerUseStat;

    public ModuleGeneralStats PowerGenStat => m_powerGenStat;

    public ModuleStats WeaponArmorStat => m_weaponArmorStat;

    public ModuleStats WeaponShieldStat => m_weaponShieldStat;

    public ModuleStats DefenseBallisticStat => m_defenseBallisticStat;

    public ModuleStats DefenseEnergyStat => m_defenseEnergyStat;

    public ModuleStats DefenseMissileStat => m_defenseMissileStat;

    public string ModuleName
    {
      get => this.m_name;
      set => this.m_name = value;
    }

    public string Description => m_description;

    public ModuleCategories Category => m_category;

    public int Cost
    {
      get => this.m_cost;
      set => this.m_cost = value;
    }

    public int RequiredPlayerLevel
    {
      get => this.m_requiredPlayerLevel;
      set => this.m_requiredPlayerLevel = value;
    }

    public int TechTreeIndex
    {
      get => this.m_techTreeIndex;
      set => this.m_techTreeIndex = value;
    }

    /// <summary>
    /// Setting a positive number of seconds stops ModuleUpdate until Update counts it down to zero
    /// or below. It keeps decreasing while the ship is in battle.
    /// </summary>
    public float TemporaryOfflineTime { private get; set; }

    public int HardCost
    {
      get { return this.m_hardCost; }
      set { this.m_hardCost = value; }
    }

    public float HpAndDamageMultiplier { get; set; } = 1f;

    public bool IsEnabled { get; set; } = true;

    public ModuleVisibility Visible
    {
      get => this._visible;
      set => this._visible = value;
    }

    public string Modification
    {
      get => this._modification;
      set => this._modification = value;
    }

    public List<ModuleAddonDescription> ModDescription
    {
      get => this._modDescription;
      set => this._modDescription = value;
    }

    /// <summary>
    /// Stays zero until SetScale runs, so a Flip before SetScale scales the module to nothing.
    /// </summary>
    Vector3 _originalScale = Vector3.zero;

    [SerializeField]
    AudioClip m_explosionAudioClip;

    ModuleCanvas _mkCanvas;

    protected int Side { get; private set; }

    public List<ModuleParameter> Parameters
    {
      get
      {
        // An empty list counts as unbuilt too, so the list is rebuilt from GetListOfParameters,
        // including subclass additions, on the first read after it is found empty.
        if ((this._parametersCache == null) || (this._parametersCache.Count == 0))
        {
          this._parametersCache = this.GetListOfParameters();
        }

        return this._parametersCache;
      }
    }

    public ModuleData ModuleData { get; private set; }

    public virtual IParametersDataProvider CreateParametersDataProvider()
    {
      return new ModuleParametersDataProvider(this, null);
    }

    /// <summary>
    /// Health starts at full here, so MaxHealth inputs must be final before this call. The sprite
    /// renderer is switched off for the battle.
    /// </summary>
    public virtual void StartBattle(List<Ship> enemies)
    {
      this._enemies = enemies;
      this.Health = this.MaxHealth;
      GetComponent<SpriteRenderer>().enabled = false;
    }

    public virtual void OnModulePlaced(bool isManual)
    {
    }

    List<ModuleParameter> _parametersCache;

    bool _damageHalfEventSent;

    bool _lastOffline;

    internal void Init(bool isBattle = false)
    {
      // Battle setup and modules with no Modification text skip the label canvas, so _mkCanvas
      // stays null and Flip leaves it alone.
      if (isBattle || this.Modification.IsNullOrEmpty())
        return;
      // Parented to Transform, which Awake sets, so Init must run after Awake.
      this._mkCanvas = UnityEngine.Object.Instantiate<ModuleCanvas>(
        CustomScriptableObject<ModuleDatabase>.Instance.CanvasPrefab, this.Transform);
      // Centres the label on the module's footprint. A 3x2 module gives (3-1, 2-1)/2 = (1, 0.5).
      this._mkCanvas.Init((this.Size - IntVector2.one) / 2f, this.Modification);
    }

    public void SetColor(Color color)
    {
      GetComponent<SpriteRenderer>().color = color;
    }

    public void ResetColor()
    {
      this.SetColor(Color.white);
    }

    public Vector2 GetSizeVector()
    {
      return new Vector2(this.m_size.x, this.m_size.y);
    }

    public IntVector2 GetSize()
    {
      return this.m_size;
    }

    public ModuleTypes ModuleType => this.m_type;

    public Sprite Icon => this.m_icon;

    public Transform Transform { get; private set; }

    public IntVector2 Size
    {
      get => this.m_size;
      set => this.m_size = value;
    }

    public string ModuleKey => _moduleKey;

    public int SlotCount => this.m_size.x * this.m_size.y;

    public ModuleParameter GetModuleParameter(ModuleParameterType moduleParameterType)
    {
      return this.Parameters.FirstOrDefault<ModuleParameter>(x => x.Type == moduleParameterType);
    }

    public List<ModuleParameter> GetUpgradableParameters()
    {
      // Keeps only parameters whose settings carry a non-default upgrade entry; parameters with a
      // null Upgrade are left out.
      return this.Parameters.Where<ModuleParameter>(x =>
      {
        if (x.Settings.Upgrade != null)
          return !x.Settings.Upgrade.IsDefault;
        return false;
      }).ToList<ModuleParameter>();
    }

    /// <summary>
    /// Returns the exact level's entry if one exists, else the closest entry below the level, else
    /// a new default instance. With levels 1, 5 and 10, a request for 7 gives gaps 6 and 2 (level
    /// 10 is skipped as not lower) and returns level 5. A request for 0 returns a new default.
    /// </summary>
    public ModuleUpgradeSettings GetUpgradeSettings(int moduleLevel)
    {
      if (this.UpgradeSettingsList.Exists(x => x.ModuleLevel == moduleLevel))
        return this.UpgradeSettingsList.First<ModuleUpgradeSettings>(x => x.ModuleLevel == moduleLevel);
      var moduleUpgradeSettings = new ModuleUpgradeSettings();
      int smallestGap = int.MaxValue;
      foreach (ModuleUpgradeSettings upgradeSettings in this.UpgradeSettingsList)
      {
        int gap = moduleLevel - upgradeSettings.ModuleLevel;
        if (smallestGap > gap && upgradeSettings.ModuleLevel < moduleLevel)
        {
          smallestGap = gap;
          moduleUpgradeSettings = upgradeSettings;
        }
      }

      return moduleUpgradeSettings;
    }

    protected virtual List<ModuleParameter> GetListOfParameters() => new List<ModuleParameter>()
    {
      this._armor,
      this._reflect,
      this._powerUsage,
      this._powerGeneration,
      this._mass,
      this._maxHealth,
      this._explosionRadius,
      this._explosionDamage
    };

    public virtual void SetModuleData(ModuleData moduleData)
    {
      this.ModuleData = moduleData;
      foreach (ModuleParameter parameter in this.Parameters)
        parameter.ConfigureParameter(moduleData);
    }

    public virtual void LoadModuleSettings(ModuleSettings moduleSettings)
    {
      foreach (var moduleParameter in this.Parameters)
        moduleParameter.Settings = moduleSettings.Parameters[(int)moduleParameter.Type];
    }

    public void ExportModuleSettings(ModuleSettings moduleSettings)
    {
      foreach (var moduleParameter in this.Parameters)
        moduleSettings.Parameters[(int)moduleParameter.Type] = moduleParameter.GetSettingsForExport();
    }

    protected virtual void Awake()
    {
      // Cached once here and used by Init, Flip, SetScale, Bounce, Explode and DistanceSort.
      this.Transform = this.GetComponent<Transform>();
    }

    void Update()
    {
      // Outside battle, or with no Ship, ShipOutOfBattle runs every frame instead.
      if ((UnityEngine.Object)this.Ship != (UnityEngine.Object)null && this.Ship.isInBattle)
      {
        this.TemporaryOfflineTime -= Time.deltaTime;
        bool isOffline = true;
        if (this.TemporaryOfflineTime <= 0f)
        {
          isOffline = false;
          this.ModuleUpdate();
        }

        // The ship is told only when the offline state changes, not every frame. The first call
        // goes out when the module first goes offline, since _lastOffline starts false.
        if (this._lastOffline == isOffline)
          return;
        this._lastOffline = isOffline;
        this.Ship.SetModulePowered(this, isOffline);
      }
      else
        this.ShipOutOfBattle();
    }

    protected virtual void ShipOutOfBattle()
    {
    }

    protected virtual void ModuleUpdate()
    {
    }

    public void ImminentDestroy()
    {
      // Zeroing Health first makes any later TakeDamage return early. Explode(false) plays sound
      // and effect but does no area damage, and the object is deactivated rather than destroyed.
      this.Health = 0.0f;
      this.Explode(false);
      EventManager.Send<ModuleDestroyedEvent>(new ModuleDestroyedEvent {module = this});
      this.Ship.ModuleDestroyed(this, false);
      this.gameObject.SetActive(false);
    }

    public override void TakeDamage(float dmg, bool armorFromDps = false, float dps = 0.0f, bool isLaser = false,
      bool isExplosive = false)
    {
      // Both inputs are scaled by the battle-wide multiplier before armour is applied. A module
      // already at zero health ignores further hits.
      float damage = dmg * BattleManager.Instance.DamageMultiplier;
      float scaledDps = dps * BattleManager.Instance.DamageMultiplier;
      if (this.Health <= 0f)
        return;
      float directDmg;
      if (armorFromDps && scaledDps > 0f)
      {
        float damageFactor = 0.0f;
        if (isLaser)
        {
          // Laser hits scale by Reflect directly, and armour is ignored on this path.
          damageFactor = this.Reflect;
        }
        else
        {
          // Armour takes away a share of the hit in proportion to the dps. With scaled dps 50 and
          // Armor 10 the factor is 0.8, so a 20 hit deals 16. Armour above the dps makes the
          // factor negative, and the Max clamps the result to 0.
          damageFactor = (scaledDps - this.Armor) / scaledDps;
        }

        directDmg = Mathf.Max(0.0f, damage * damageFactor);
      }
      else
        directDmg = Mathf.Max(0.0f, damage - this.Armor);

      base.TakeDamage(directDmg, armorFromDps, scaledDps, isLaser, isExplosive);
      this.Health -= directDmg;

      EventManager.Send<ModuleDamagedEvent>(new ModuleDamagedEvent
        {
          module = this,
          damage = directDmg
        });
      // The flag is private and never cleared here, so the half-health event goes out at most once
      // per module instance.
      if (!this._damageHalfEventSent && this.Health < this.MaxHealth / 2f)
      {
        this._damageHalfEventSent = true;
        EventManager.Send<ModuleLostHalfHealth>(new ModuleLostHalfHealth
          {
            module = this
          });
      }

      if (this.Health > 0f)
        return;
      // Explode runs before the Ship is told and before Destroy, because it reads Cell and
      // Transform for area damage and the effect. Unity destroys the object at the end of the
      // frame.
      this.Explode(true);
      EventManager.Send<ModuleDestroyedEvent>(new ModuleDestroyedEvent
        {
          module = this
        });
      this.Ship.ModuleDestroyed(this, true);
      UnityEngine.Object.Destroy(this.gameObject);
    }

    void Explode(bool doDamage)
    {
      // Modules with no explosion radius make no sound or effect either.
      if (this.ExplosionRadius <= 0f)
        return;
      if ((UnityEngine.Object)this.m_explosionAudioClip != (UnityEngine.Object)null)
      {
        AudioManager.Instance.Play(Audio.Channel.SoundEffectsGeneric, this.m_explosionAudioClip, 0.0f);
      }

      // The radius is cut to whole cells, so 1.7 becomes 1.
      if (doDamage) this.Ship.DealAoeDamageAt(this.ExplosionDamage, this.Cell.GridPosition, (int)this.ExplosionRadius);
      EffectManager.Instance.SpawnExplosion(this.ExplosionDamage, m_internalExplosionPrefab, this.Transform.position);
    }

    public int GetHardCost(int soft)
    {
      // Scales hard cost down by the share of soft cost already paid. With m_hardCost 10, m_cost
      // 100 and soft 40: ceil(10 * 0.6) = 6.
      return Mathf.CeilToInt(this.m_hardCost * (1f - (float)soft / this.m_cost));
    }

    public virtual void SetSide(int value)
    {
      this.Side = value;
    }

    public void Bounce()
    {
      // Shrinks the module by 0.3 on each axis and springs back over 0.25 s. The x part is
      // mirrored when the module is flipped, so the punch acts the same way on both sides.
      Vector3 punch = Vector3.one * -0.3f;
      if (this.Transform.localScale.x < 0f)
        punch.x *= -1f;
      this.Transform.DOPunchScale(punch, 0.25f, 0, 0.0f).Play<Tweener>();
    }

    internal virtual void Flip(int multi)
    {
      // Uses the scale stored by SetScale, so repeated flips do not build up; multi is the sign
      // for x.
      this.Transform.localScale = new Vector3(multi * this._originalScale.x, this._originalScale.y,
        this._originalScale.z);
      if ((UnityEngine.Object)this._mkCanvas != (UnityEngine.Object)null)
        this._mkCanvas.Flip(multi);
    }

    internal void SetScale(Vector3 newScale)
    {
      this._originalScale = newScale;
      this.Transform.localScale = newScale;
    }

    [Serializable]
    public class ModuleAddonDescription
    {
      public string DescriptionId;
      public string Value;
    }
  }
}
