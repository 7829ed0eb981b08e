/*
 * Heals damaged modules of the same ship from a limited healing budget. The budget is refilled
 * from the MaxHeal parameter whenever module data or settings are loaded. Each module update drops
 * destroyed patients and admits at most one random damaged module while below MaxPatients. It then
 * gives every patient up to HealSpeed health per second, takes what was given from the budget, and
 * releases patients once they are at full health. When the budget is zero or below, the update
 * does nothing more.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.Modules;
using Modules;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ShipBuilding.Modules
{
    public class RepairBay : Module
    {
        [SerializeField] private ModuleParameter _maxHeal = new ModuleParameter(ModuleParameterType.MaxHeal);
        [SerializeField] private ModuleParameter _healSpeed = new ModuleParameter(ModuleParameterType.HealSpeed);
        [SerializeField] private ModuleParameter _maxPatients = new ModuleParameter(ModuleParameterType.MaxPatients);

        /// <summary>
        /// Current patients. No module appears twice, because one is added only after a Contains
        /// check.
        /// </summary>
        private readonly List<Module> _healingModules = new List<Module>();
        [SerializeField] private ParticleSystem m_particleSystem;
        private ParticleSystem.EmitParams _emitParams = new ParticleSystem.EmitParams()
        {
            startSize = 1.2f,
            startLifetime = 0.7f,
            startColor = Color.white,
        };
        /// <summary>
        /// Healing left to give. SetModuleData and LoadModuleSettings reset it to MaxHeal, and
        /// every point healed lowers it.
        /// </summary>
        private float _currentMaxHeal;
        /// <summary>
        /// Counts down between particle bursts; each burst sets it back to 0.1 seconds.
        /// </summary>
        private float _particleDelay;

        
        public override IParametersDataProvider CreateParametersDataProvider()
        {
            return new RepairBayParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        public float MaxHeal => _maxHeal.Value;
        public float HealSpeed => _healSpeed.Value;
        public float MaxPatients => _maxPatients.Value;

        protected override List<ModuleParameter> GetListOfParameters()
        {
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.AddRange(new[]
            {
                _maxHeal,
                _healSpeed,
                _maxPatients,
            });
            return moduleParameters;
        }
        
        public override void SetModuleData(ModuleData moduleData)
        {
            base.SetModuleData(moduleData);
            _currentMaxHeal = _maxHeal.Value;
        }

        public override void LoadModuleSettings(ModuleSettings moduleSettings)
        {
            base.LoadModuleSettings(moduleSettings);

            _currentMaxHeal = MaxHeal;
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            if(_currentMaxHeal <= 0f) return;

            _healingModules.RemoveAll(m => m.Health <= 0f);
            // Only one patient can be admitted per frame, so filling several free slots takes
            // several frames.
            if (_healingModules.Count < MaxPatients)
            {
                Module damagedModule = Ship.GetRandomDamagedAliveModule();
                if (damagedModule != null && !_healingModules.Contains(damagedModule))
                {
                    _healingModules.Add(damagedModule);
                }
            }
            
            {
                for (int i = 0; i < _healingModules.Count; i++)
                {
                    var module = _healingModules[i];
                    // Heal is capped by the missing health, e.g. MaxHealth 100, Health 97,
                    // HealSpeed 10 and a 0.5 second frame give min(3, 5) = 3.
                    float healAmount = Mathf.Clamp(module.MaxHealth - module.Health, 0f, HealSpeed * Time.deltaTime);
                    module.Health += healAmount;
                    // The last heal can take the budget below zero, e.g. 1 left minus a 3 point
                    // heal leaves -2; the check at the top then ends healing.
                    _currentMaxHeal -= healAmount;

                    // The delay drops once per patient per frame, so bursts come more often when
                    // there are more patients.
                    _particleDelay -= Time.deltaTime;
                    if (_particleDelay < 0f)
                    {
                        _particleDelay = 0.1f;
                        var velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                        velocity = velocity.normalized * Random.Range(0.5f, 2f);
                        _emitParams.velocity = velocity;
                        _emitParams.position = module.Transform.position;
                        m_particleSystem.Emit(_emitParams, 1);
                    }
                }
            }
            
            // Patients at full health free their slot for admission in a later frame.
            _healingModules.RemoveAll(m => m.Health >= m.MaxHealth);
        }
    }
}
