using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A reporter: while the game plays, its Image swaps between the closed-mouth and the open-mouth
/// sprite every talkInterval seconds.
/// </summary>
public abstract class Character : MonoBehaviour
{
    [SerializeField] private Sprite mouthClosed;

    [SerializeField] private Sprite mouthOpen;

    [SerializeField] private float talkInterval = 0.2f;

    protected void Start()
    {
        StartCoroutine(Talk(GetComponent<Image>()));
    }

    private IEnumerator Talk(Image image)
    {
        float time = 0f;
        while (true)
        {
            yield return null;
            if (time >= talkInterval)
            {
                image.sprite = image.sprite == mouthOpen ? mouthClosed : mouthOpen;
                time = 0f;
            }
            time += Time.deltaTime;
        }
    }
}
