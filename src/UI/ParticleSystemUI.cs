/*
 * Moves the particle system's renderer into the sorting layer named particle on Start.
 */
using UnityEngine;

namespace UI
{
	[RequireComponent(typeof(ParticleSystem))]
	public class ParticleSystemUI : MonoBehaviour
	{
		private void Start()
		{
			GetComponent<Renderer>().sortingLayerName = "particle";
		}
	}
}
