/*
 * Writes the words one per line into its text and hides itself when hideNote is set; Awake exposes
 * the instance as Instance.
 */
using TMPro;
using UnityEngine;

public class CensoredWordsNote : MonoBehaviour
{
    public static CensoredWordsNote Instance { get; private set; }

    [SerializeField] private TextMeshProUGUI wordsText;

    private void Awake()
    {
        Instance = this;
    }

    public void ChangeWords(string[] words, bool hideNote)
    {
        wordsText.text = string.Join("\n", words);
        gameObject.SetActive(!hideNote);
    }
}
