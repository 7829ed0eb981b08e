/*
 * Gun that fires a burst of free-flying scrap pieces. Each attack spawns JunkCount pieces from the
 * projectile cache at the launcher. Each piece gets this side and layer, a random sprite, a random
 * spin and push, and the configured hit points and lifetime. JunkCount and the lifetime come from
 * module parameters, while the force range and hit points are serialized fields.
 */
using System.Collections.Generic;
using Data.Modules;
using Modules;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using UnityEngine.Serialization;

namespace ShipBuilding.Modules
{
    public class ScrapLauncher : Gun
    {
        [SerializeField] private ModuleParameter _junkCount = new ModuleParameter(ModuleParameterType.JunkCount);
        [SerializeField] private ModuleParameter _junkLifetime = new ModuleParameter(ModuleParameterType.JunkLifetime);
        
        [SerializeField] private Scrap m_scrapPrefab;

        [SerializeField] private float m_scrapHP;
        [SerializeField] private int m_scrapForceMin;
        [SerializeField] private int m_scrapForceMax;

        [SerializeField] private List<Sprite> m_scrapSpriteList = new List<Sprite>();

        /// <summary>
        /// The parameter value is truncated, e.g. 3.9 gives 3 pieces.
        /// </summary>
        public int JunkCount => (int) _junkCount.Value;
        public float ScrapLifetime => _junkLifetime.Value;

        public override IParametersDataProvider CreateParametersDataProvider()
        {
            return new ScrapLauncherParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        protected override List<ModuleParameter> GetListOfParameters()
        {
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.AddRange(new[]
            {
                _junkCount, _junkLifetime
            });
            return moduleParameters;
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            TimeToNextAttack = RandomizedAttackTime;
            for (int i = 0; i < JunkCount; i++)
            {
                // The difference of two uniform values lies in [-ShootSpread, ShootSpread] and
                // clusters around zero, e.g. a spread of 10 gives angles near 0 more often than
                // near ±10.
                var randomSpread = (UnityEngine.Random.value * ShootSpread) - (UnityEngine.Random.value * ShootSpread);
                var direction = (enemy.transform.position - Transform.position).normalized;
                direction = Quaternion.Euler(0, 0, randomSpread) * direction;
                Scrap junk = (Scrap)NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_scrapPrefab, null);
                junk.transform.position = Transform.position;
                junk.SetSide(Side);
                junk.SetLayer(Side);
                junk.SetSprite(m_scrapSpriteList[Random.Range(0, m_scrapSpriteList.Count)]);
                // The integer overload of Range excludes its upper bound, so angles run from 0 to
                // 358.
                var randomAngle = Random.Range(0, 359);
                
                // The push direction is turned by the negative of the piece's own rotation, so
                // each piece travels at a different angle from its aim.
                direction = Quaternion.Euler(0f, 0, -randomAngle) * direction;
                junk.transform.eulerAngles = new Vector3(0f, 0f, randomAngle);
                // This integer overload also excludes its upper bound, so the force is a whole
                // number from m_scrapForceMin up to m_scrapForceMax - 1.
                junk.AddForce(direction * Random.Range(m_scrapForceMin, m_scrapForceMax));
                junk.SetHp(m_scrapHP);
                junk.SetLifeTime(ScrapLifetime);
            }
        }
    }
}
