/*
 * Looks up the data and tracking services, loads the stored PlayerData and registers a callback on
 * it. The callback logs "2" and then unregisters itself on its first run.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    public ServiceCenter services;

    private PlayerData playerData;

    public IDataService dataService;

    [SerializeField]
    public TrackingService trackingService;

    // Start is called before the first frame update
    void Start()
    {
        dataService = services.GetService<IDataService>();
        trackingService = services.GetService<TrackingService>();
        playerData = dataService.GetSingleData<PlayerData>("PlayerData");
        trackingService.AddTracking(playerData, CallBack);
    }

    public void CallBack()
    {
        Debug.Log("2");
        trackingService.RemoveTracking(playerData, CallBack);
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
