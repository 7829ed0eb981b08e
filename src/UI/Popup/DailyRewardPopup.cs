/*
 * Timed popup for the daily reward. The setters show each currency amount and hide its holder when
 * the value is not positive, and SetModule shows a module icon if the database has that prefab.
 * Start slides the content to the show position, holds it there, then slides it to the hide
 * position, splitting Timer into three equal parts.
 */
using DG.Tweening;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class DailyRewardPopup : TimeoutPopup
    {
        [SerializeField] private Transform _content;
		[SerializeField] private Transform _showPosition;
		[SerializeField] private Transform _hidePosition;

		[SerializeField] private Text hardAmount;
		[SerializeField] private Text softAmount;
		[SerializeField] private Text xpAmount;
		[SerializeField] private GameObject hardHolder;
		[SerializeField] private GameObject xpHolder;
		[SerializeField] private GameObject softHolder;
		[SerializeField] private ModuleIcon _moduleIcon;

		private void Awake()
		{
			// The icon stays hidden unless SetModule finds a prefab.
			_moduleIcon.gameObject.SetActive(false);
		}

		void Start()
		{
			// For example, a Timer of 3 gives 1 s sliding in, 1 s holding and 1 s sliding out.
			float maxAnimationTime = Timer / 3.0f;
			DOTween.Sequence()
			       .Append(_content.DOMoveY(_showPosition.transform.position.y, maxAnimationTime))
			       .AppendInterval(maxAnimationTime)
			       .Append(_content.DOMoveY(_hidePosition.transform.position.y, maxAnimationTime))
			       .Play();
		}
		
		public void SetHard(int value)
		{
			// The text is written even for zero or negative values; only the holder is hidden.
			hardHolder.SetActive(value > 0);
			hardAmount.text = value.ToString();
		}

		public void SetSoft(int value)
		{
			softHolder.SetActive(value > 0);
			softAmount.text = value.ToString();
		}

		public void SetExperience(long value)
		{
			xpHolder.SetActive(value > 0);
			xpAmount.text = value.ToString();
		}

		public void SetModule(string moduleId)
		{
			var modulePrefab = Data.CustomScriptableObject<Data.ModuleDatabase>.Instance.GetModulePrefab(moduleId);
			_moduleIcon.gameObject.SetActive(modulePrefab != null);
			if (modulePrefab == null)
				return;
			
			_moduleIcon.SetModule(modulePrefab);
		}
    }
}
