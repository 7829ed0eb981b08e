/*
 * Lets the player forfeit a battle by opening the battle manager's forfeit dialog, but only after
 * the first-time flow is complete; before that, the button hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ForfeitButton : MonoBehaviour
{
	[Zenject.Inject] private readonly BattleManager _battleManager;
	[Zenject.Inject] private readonly FirstTimeFlow _firstTimeFlow;

	private Button _button = null;

	private void Awake()
	{
		if (_firstTimeFlow.IsCompleted())
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(Forfeit);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void Forfeit()
	{
		_battleManager.ShowForfeitDialog();
	}
}
