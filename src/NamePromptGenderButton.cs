/*
 * One of a pair of gender buttons. Choosing it passes its gender to the nickname prompt and the
 * portrait selector, shows its active sprite and sets the paired button to inactive, so only one
 * looks selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePromptGenderButton : MonoBehaviour
{
    [SerializeField] private Data.Genders m_gender;
    [SerializeField] private NicknamePrompt m_namePromprt;
    [SerializeField] private NamePromptGenderButton m_pair;
    [SerializeField] private PortraitSelector m_portraitSelector;
    [SerializeField] private Image m_image;
    [SerializeField] private Sprite m_activeSprite;
    [SerializeField] private Sprite m_inactiveSprite;

    public void Choose()
    {
        m_namePromprt.SetGender(m_gender);
        m_image.sprite = m_activeSprite;
        m_pair.RemoveHighlight();
        m_portraitSelector.Choose(m_gender);
    }

    public void RemoveHighlight()
    {
        m_image.sprite = m_inactiveSprite;
    }
}
