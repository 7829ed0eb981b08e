/*
 * Battle-time visual for one ship cell. Each frame it tints the sprite by the module's health
 * fraction. After FlashDamage it adds a fading white flash and a flicker. Once health is low, it
 * may attach a smoke effect. Cells without a module are deactivated at Start, the offline icon
 * follows isOffline, and any smoke is stopped when the cell is destroyed.
 */
using System.Collections.Generic;
using Effects;
using UnityEngine;

namespace ShipBuilding
{
    public class ShipBattleCell : ShipCell
    {
        /// <summary>
        /// Ordered from the lowest health band to the highest, since a higher health fraction picks
        /// a higher index.
        /// </summary>
        [SerializeField] private List<Color> _healthColors;
        [SerializeField] private Color _destroyedColor;

        [SerializeField] private List<ParticleEffect> _smokePrefabs;

        [SerializeField] private SpriteRenderer _offlineIconRenderer;
        
        private SpriteRenderer _spriteRenderer;
        private float _damageFlashTimer;

        private const float ConstantDamageFlickerTime = 0.05f;
        private float _constantDamageFlashTimer;
        private bool _constantDamageFlash = true;
        
        private const float FlashTime = 0.2f;
        
        private ParticleEffect _smoke;
        
        private const float SmokeHealthPercentage = 0.25f;
        private const float SmokeChance = 0.2f;
        /// <summary>
        /// Rolled once per cell at Start, so about one cell in five can ever smoke.
        /// </summary>
        private bool _canSmoke;
        
        private void Start()
        {
            if (Module == null)
            {
                gameObject.SetActive(false);
                return;
            }

            _spriteRenderer = GetComponent<SpriteRenderer>();
            _canSmoke = Random.value < SmokeChance;
        }

        private void OnDestroy()
        {
            if (_smoke != null)
            {
                // Lifetime 0 and Stop end the smoke; otherwise Update would keep extending its
                // lifetime.
                _smoke.SetLifetime(0);
                _smoke.ParticleSystem.Stop();
                _smoke = null;
            }
        }
        
        private bool _offline;

        public bool isOffline
        {
            get => _offline;
            set {
                _offline = value;
                UpdateOfflineGraphic();
            }
        }

        private void UpdateOfflineGraphic()
        {
            _offlineIconRenderer.gameObject.SetActive(_offline);
        }

        private void Update()
        {
            float hpPercentage = Module != null ? Module.Health/Module.MaxHealth : 0;

            // Smoke starts below 25 % health and is spawned only once, because _smoke stays set
            // afterwards.
            if (hpPercentage < SmokeHealthPercentage && _smoke == null && _canSmoke)
            {
                _smoke = NonPersistentSingleton<EffectManager>.Instance.Spawn(_smokePrefabs.GetRandomItem(), Transform.position);
            }

            if (_smoke != null)
            {
                // The smoke size is random between 0.05 and 0.2 each frame, which makes it
                // flicker.
                var scale = Random.Range(ConstantDamageFlickerTime, FlashTime);
                _smoke.transform.localScale  = new Vector3(scale, scale, 1);
                _smoke.transform.position = Transform.position + new Vector3(0,0,-1);
                // Refreshed every frame, so the smoke lasts as long as the cell keeps updating.
                _smoke.SetLifetime(5);
                var particleSystem = _smoke.ParticleSystem;
                // Paused while the ship warps and played again afterwards.
                if (Ship.IsWarping)
                    particleSystem.Pause();
                else if (!particleSystem.isPlaying)
                    particleSystem.Play();
            }

            // E.g. four colors and 60 % health give floor(2.4) = 2; full health gives 4, which is
            // clamped to 3.
            int index = Mathf.Clamp(Mathf.FloorToInt(hpPercentage * _healthColors.Count), 0, _healthColors.Count - 1);
            Color color = hpPercentage <= 0 ? _destroyedColor : _healthColors[index];

            // t falls from 1 right after FlashDamage to 0 over 0.2 seconds.
            var t = _damageFlashTimer/FlashTime;
            
            color = Color.Lerp(color, Color.white, t); 
            // During a flash, alpha rises above the ship's base by up to 1.
            color.a = Ship.BaseHealthAlpha + t;

            // For the first 0.1 seconds of a flash, alpha flips to 0.5 every 0.05 seconds.
            if (_damageFlashTimer >= 0.1f)
            {
                _constantDamageFlashTimer -= Time.deltaTime;
                if (_constantDamageFlashTimer < 0)
                {
                    _constantDamageFlashTimer = ConstantDamageFlickerTime;
                    _constantDamageFlash = !_constantDamageFlash;
                }
                if (_constantDamageFlash)
                    color.a = 0.5f;
            }
            
            _spriteRenderer.color = color;
            _damageFlashTimer -= Time.deltaTime;
            // Clamping keeps the timer from going below zero, so t never goes negative.
            _damageFlashTimer = Mathf.Clamp(_damageFlashTimer, 0, FlashTime);
        }

        public void FlashDamage()
        {
            _damageFlashTimer = FlashTime;
        }
    }
}
