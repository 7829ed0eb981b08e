/*
 * Base for projectile components. It stores a side number, compared against the sides of ships,
 * shields and scrap, and the owning module that is credited with damage.
 */
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Projectile : MonoBehaviour
    {
        protected Modules.Module m_owner;
        protected int m_side;

        public void SetSide(int side)
        {
            m_side = side;
        }

        public int side
        {
            get { return m_side; }
        }

        public Modules.Module owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }
    }
}
