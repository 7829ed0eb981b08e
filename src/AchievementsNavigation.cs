/*
 * Switches the achievements tab button to its active sprite and asks the games service to open its
 * achievements screen, both when enabled and from GoToAchievements; the close callback only logs.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils.GamesService;

public class AchievementsNavigation : MonoBehaviour
{
    [SerializeField]
    private AchievementView m_achievements;
    [SerializeField]
    private Image m_achievementsButton;
    [SerializeField]
    private Sprite m_activeButtonSprite;
    [SerializeField]
    private Sprite m_inactiveButtonSprite;

    private void OnEnable()
    {
        m_achievementsButton.sprite = m_activeButtonSprite;
        GamesServiceManager.Instance.ShowAchievementsUI(
            delegate ()
            {
                Debug.Log("Achievements UI Closed");
            }
        );
    }

    public void GoToAchievements()
    {
        DisableAll();
        m_achievementsButton.sprite = m_activeButtonSprite;
        GamesServiceManager.Instance.ShowAchievementsUI(
            delegate ()
            {
                Debug.Log("Achievements UI Closed");
            }
        );
    }

    /// <summary>
    /// Sets the inactive sprite and hides the achievements view; GoToAchievements then restores the
    /// active sprite, so the view stays hidden.
    /// </summary>
    private void DisableAll()
    {
        m_achievementsButton.sprite = m_inactiveButtonSprite;
        m_achievements.gameObject.SetActive(false);
    }
}
