/*
 * Hides its game object in its first Start; Update does nothing.
 */
using UnityEngine;

public class StartDeactive : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
    
    private void Update()
    {

    }
}
