/*
 * Each Contact call sets this object active if it is inactive in the hierarchy and inactive
 * otherwise.
 */
using UnityEngine;

public class SimpleContact : MonoBehaviour
{
    public void Contact()
    {
        gameObject.SetActive(!gameObject.activeInHierarchy);
    }
}
