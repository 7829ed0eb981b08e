/*
 * Keeps a UI Text grouped in threes with commas, reformatting whenever its text differs from the
 * last formatted value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextNumberDotDivider : MonoBehaviour
{
    Text m_text;
    string m_lastText;

    void Start()
    {
        m_text = GetComponent<Text>();
    }

    void Update()
    {
        // m_lastText holds the formatted output, so text this component wrote is not reformatted
        // again.
        if (!m_text.text.Equals(m_lastText))
        {
            m_text.text = Convert(m_text.text);
            m_lastText = m_text.text;
        }
    }

    /// <summary>
    /// Walks from right to left and puts a comma before every fourth character; e.g. 1234567
    /// becomes 1,234,567, and 123 stays unchanged.
    /// </summary>
    public static string Convert(string str)
    {
        string result = "";
        var counter = 1;

        for (int i = str.Length - 1; i >= 0; i--)
        {
            result = str.Substring(i, 1) + (counter != 4 ? "" : ",") + result;

            if (counter == 4)
            {
                counter = 1;
            }

            counter++;
        }

        return result;
    }
}
