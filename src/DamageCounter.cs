/*
 * Spawns a text mesh under this singleton at a world position, showing the damage truncated to one
 * decimal, for example 12.37 becomes 12.3.
 */
using UnityEngine;

public class DamageCounter : NonPersistentSingleton<DamageCounter>
{
	[SerializeField] TextMesh m_textMeshPrefab;

	internal void ShowDamageAt(Vector3 pos, float dmg)
	{
		var tmesh = Instantiate(m_textMeshPrefab);
		tmesh.transform.SetParent(transform);
		tmesh.transform.position = pos;
		tmesh.text = (Mathf.FloorToInt(dmg * 10) / 10f).ToString();
	}
}
