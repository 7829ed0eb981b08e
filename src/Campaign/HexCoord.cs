using System;
using UnityEngine;

namespace Campaign
{
    /// <summary>
    /// Axial coordinates of a pointy-top hex: Q is the column, R the row (rows go up with R).
    /// </summary>
    public struct HexCoord : IEquatable<HexCoord>
    {
        private static readonly float Sqrt3 = Mathf.Sqrt(3f);

        private static readonly HexCoord[] Directions =
        {
            new HexCoord(1, 0),
            new HexCoord(1, -1),
            new HexCoord(0, -1),
            new HexCoord(-1, 0),
            new HexCoord(-1, 1),
            new HexCoord(0, 1),
        };

        public HexCoord(int q, int r)
        {
            Q = q;
            R = r;
        }

        public int Q { get; }
        public int R { get; }

        /// <summary>
        /// Centre of the hex in units of the hex radius (centre to corner).
        /// </summary>
        public Vector2 Position()
        {
            return new Vector2(Sqrt3 * (Q + R / 2f), 1.5f * R);
        }

        public HexCoord Neighbor(int direction)
        {
            return this + Directions[((direction % 6) + 6) % 6];
        }

        public static HexCoord operator +(HexCoord a, HexCoord b)
        {
            return new HexCoord(a.Q + b.Q, a.R + b.R);
        }

        public static bool operator ==(HexCoord a, HexCoord b)
        {
            return a.Q == b.Q && a.R == b.R;
        }

        public static bool operator !=(HexCoord a, HexCoord b)
        {
            return !(a == b);
        }

        public bool Equals(HexCoord other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is HexCoord other && this == other;
        }

        public override int GetHashCode()
        {
            return (Q * 397) ^ R;
        }

        public override string ToString()
        {
            return $"({Q}, {R})";
        }
    }
}
