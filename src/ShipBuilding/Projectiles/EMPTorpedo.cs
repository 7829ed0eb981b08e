/*
 * A torpedo that, on hitting an enemy ship, finds the cells within its explosion radius around the
 * impact cell, takes each one's module offline for the configured time, and explodes. On an enemy
 * shield it flashes and damages the shield, then explodes. The offline time is supplied through
 * the write-only offlineTime property.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Projectiles
{
	public class EMPTorpedo : Torpedo
	{
		/// <summary>
		/// Reused on every hit and cleared before filling, so a hit does not allocate a new list.
		/// </summary>
		private readonly List<ShipCell> _tempCells = new List<ShipCell>();
		private float _offlineTime;

		protected override void OnTriggerEnter2D(Collider2D coll)
		{
			// A torpedo already deactivated by an earlier trigger this frame must not apply its
			// effects or explode a second time.
			if (!gameObject.activeSelf)
				return;

			var hitShip = coll.GetComponent<Ship>();
			if (hitShip && hitShip.Side != m_side)
			{
				var cell = hitShip.GetCellPos(transform.up, transform.position, Mathf.Abs(m_aliveTime - m_lifeTime));
				_tempCells.Clear();
				hitShip.GetCellsInAreaNonAlloc(_tempCells, cell, m_explosionRadius, false);
				for (int i = 0; i < _tempCells.Count; i++)
					_tempCells[i].Module.TemporaryOfflineTime = _offlineTime;
				
				Explode();
			}
			
			var shield = coll.gameObject.GetComponent<EnergyShield>();
			if (shield && shield.Side != m_side)
			{
				shield.FlashPosition(transform.position);;
				shield.TakeDamage(m_damage,false);

				Explode();
			}
		}

		public float offlineTime
		{
			set { _offlineTime = value; }
		}
	}
}
