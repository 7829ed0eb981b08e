/*
 * An empty PropertyAttribute subclass that carries no data and serves as a field marker.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
}
