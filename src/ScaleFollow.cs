/*
 * Copies another transform's local scale onto this object every frame, and does nothing while no
 * target is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleFollow : MonoBehaviour
{
    public Transform transformFollow;

    void Start()
    {
        
    }

    void Update()
    {
        if(transformFollow)
        transform.localScale = transformFollow.localScale;
    }
}
