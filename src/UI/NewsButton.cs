/*
 * Shows a news button that opens its configured address when clicked. It is visible only when the
 * player level, first-time flow, settings and conversion filter all allow it.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
	[RequireComponent(typeof(Button))]
	public class NewsButton : MonoBehaviour
	{
		[Inject]
		private PlayerData _playerData;

		[Inject]
		private Settings _settings;
		
		[Inject]
		private FirstTimeFlow _firstTimeFlow;
		
		[SerializeField]
		private string _url = "http://game-news.example/news/";

		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
			UpdateState();

			_playerData.PlayerLevelChanged += OnLevelChanged;
		}

		private void OnDestroy()
		{
			_playerData.PlayerLevelChanged -= OnLevelChanged;
		}

		private void OnLevelChanged()
		{
			UpdateState();
		}

		private void UpdateState()
		{
			// Needs level 3 or more, a completed first-time flow, the news button enabled in
			// settings and the conversion filters passing; this is rechecked only in Awake and on
			// level changes.
			bool isActive = _playerData.PlayerLevel >= 3 && _firstTimeFlow.IsCompleted() && _settings.VisibleButtonNews && _settings.ButtonNewsConversionFilters.Check(_playerData.ConversionData);
			gameObject.SetActive(isActive);
		}

		private void OnClick()
		{
			Application.OpenURL(_url);
		}
	}
}
