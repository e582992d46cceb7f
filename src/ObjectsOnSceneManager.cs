using UnityEngine;

public class ObjectsOnSceneManager : MonoBehaviour
{
    /// <summary>
    /// Each situation is a group with a background and a reporter.
    /// </summary>
    [SerializeField] private GameObject[] situations;

    public void SetSituation(int situation)
    {
        for (int i = 0; i < situations.Length; i++)
        {
            situations[i].SetActive(i == situation);
        }
    }
}
