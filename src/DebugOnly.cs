/*
 * Disables its GameObject at Awake unless Application.version has more than three dot-separated
 * parts.
 */
using UnityEngine;

public class DebugOnly : MonoBehaviour
{
    void Awake()
    {
        if (Application.version.Split('.').Length <= 3)
        {
            gameObject.SetActive(false);
        }
    }
}
