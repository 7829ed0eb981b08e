/*
 * Brightens a sprite on each explosion event and fades it back out. Each explosion adds radius
 * times the multiplier to alpha, capped at the maximum, and enables the component so Update lowers
 * alpha every second.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
public class ExplosionSpriteLuminator : MonoBehaviour
{
	[SerializeField] private float _explosionRadiusMultiplier = 0.9f;
	[SerializeField] private float _vanishSpeed               = 0.7f;
	[SerializeField] private float _maxAlpha                  = 0.7f;

	private float          _alpha;
	private SpriteRenderer _spriteRenderer;

	private void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();

		EventManager.Attach<ExplosionOccuredEvent>(OnExplosionOccurred);

		var color = _spriteRenderer.color;
		color.a                = 0;
		_spriteRenderer.color  = color;
		this.enabled = false;
	}

	private void Update()
	{
		_alpha -= Time.deltaTime * _vanishSpeed;

		if (_alpha < 0)
		{
			// Below zero the component disables itself, and the clamp below still writes alpha 0
			// on this final frame.
			this.enabled = false;
		}

		_alpha = Mathf.Max(_alpha, 0);

		var color = _spriteRenderer.color;
		color.a                = _alpha;
		_spriteRenderer.color  = color;
	}

	private void OnDestroy()
	{
		EventManager.Detach<ExplosionOccuredEvent>(OnExplosionOccurred);
	}

	private void OnExplosionOccurred(ExplosionOccuredEvent e)
	{
		_alpha += e.explosionRadius * _explosionRadiusMultiplier;

		_alpha = Mathf.Min(_alpha, _maxAlpha);

		this.enabled = true;
	}
}
