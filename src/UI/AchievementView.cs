/*
 * Fills a scroll list with one copy of a template row for each entry in the static achievement
 * list. Each row gets a localized title and description, plus a background sprite chosen by
 * whether that achievement is unlocked. The container's height is then set to fit all the rows,
 * the list is scrolled to the top, and the template is hidden. Each call to Setup adds another
 * full set of rows.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
  public class AchievementView: MonoBehaviour
  {
    [SerializeField]
    private Sprite m_lockedAchievement;
    [SerializeField]
    private Sprite m_unlockedAchievement;
    [SerializeField]
    private Transform m_container;
    [SerializeField]
    private RectTransform m_achievementTemplate;
    [SerializeField]
    private ScrollRect m_scrollRect;

    public void Setup()
    {
      foreach (var achievement in Achievements.achievements)
      {
        // Copies are made while the template is still active, because Instantiate copies the
        // active state and the template is hidden only after the loop.
        var achievementItem = Instantiate(m_achievementTemplate);
        achievementItem.transform.SetParent(m_container, false);
        // The template needs children named "Title" and "Desc" with Text components, or this line
        // throws.
        var titleText = achievementItem.transform.Find("Title").GetComponent<Text>();
        var descText = achievementItem.transform.Find("Desc").GetComponent<Text>();
        var backgroundImage = achievementItem.GetComponent<Image>();
        titleText.text = BehaviourSingleton<Localizer>.Instance.Convert(achievement.title);
        descText.text = BehaviourSingleton<Localizer>.Instance.Convert(achievement.description);
        if (BehaviourSingleton<Achievements>.Instance.IsUnlocked(achievement.id))
        {
          backgroundImage.sprite = m_unlockedAchievement;
        }
        else
        {
          backgroundImage.sprite = m_lockedAchievement;
        }
      }

      var containerSize = m_container.GetComponent<RectTransform>().sizeDelta;
      // For example, 10 achievements with 80-unit rows give a height of 800; the width is kept.
      m_container.GetComponent<RectTransform>().sizeDelta = new Vector2(containerSize.x,
        m_achievementTemplate.sizeDelta.y * ( Achievements.achievements.Count ) );
      // (0, 1) is the top-left, so the list opens at its first row.
      m_scrollRect.normalizedPosition = new Vector2(0, 1);
      m_achievementTemplate.gameObject.SetActive(false);
    }
  }
}
