using UnityEngine;

public class Test2 : MonoBehaviour
{
    public ServiceCenter services;

    public IDataService dataService;

    public TrackingService trackingService;
    // Start is called before the first frame update
    void Start()
    {
        dataService = services.GetService<IDataService>();
        trackingService = services.GetService<TrackingService>();
        PlayerData playerData = dataService.GetSingleData<PlayerData>("PlayerData");
        // playerData is local and CallBack never unregisters, so "1" is logged on every
        // notification.
        trackingService.AddTracking(playerData, CallBack);
    }

    public void CallBack()
    {
        Debug.Log("1");
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
