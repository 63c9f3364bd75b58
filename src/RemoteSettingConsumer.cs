/*
 * Waits after Start, checking once per frame, until the cross-promotion singleton reports ready or
 * Timeout seconds have passed.
 */
using UnityEngine;
using DG.Tweening;

public class RemoteSettingConsumer : MonoBehaviour
{
    public float Timeout = 0.125f;
    public float SpeedFactor;
    public float StrengthFactor;
    public float SpawnRateFactor;

    void Start()
    {
        StartCoroutine(GetRemoteSettings(Time.time));
    }

    System.Collections.IEnumerator GetRemoteSettings(float startTime)
    {
        // The loop ends on whichever comes first, readiness or the timeout, which by default is
        // 0.125 s after startTime.
        while (!XCrossPromote.Instance.Ready && Time.time - startTime < Timeout)
        {
            yield return null;
        }
    }
}
