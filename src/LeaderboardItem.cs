/*
 * A leaderboard row whose write-only properties push values straight into its texts and
 * background; only the rating is also stored, so the leaderboard can read it back when grouping
 * rows into leagues.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    [SerializeField] private Text m_nameText;
    [SerializeField] private Text m_rankText;
    [SerializeField] private Text m_ratingText;
    [SerializeField] private Image m_background;
    [SerializeField] private Sprite m_highlightBackground;
    [SerializeField] private Sprite m_normalBackground;

    private int m_rating;
    
    public string playerName { set => m_nameText.text = value; }
    /// <summary>
    /// Negative ranks display as ?.
    /// </summary>
    public int rank { set => m_rankText.text = (value < 0 ? "?" : value.ToString()); }

    public new int rating 
    {
        set
        {
            m_ratingText.text = value.ToString();
            m_rating = value;
        }
        get => m_rating;
    }

    public bool highlight
    {
        set => m_background.sprite = value ? m_highlightBackground : m_normalBackground;
    }

    public Vector2 anchoredPosition => ((RectTransform) transform).anchoredPosition;
}
