/*
 * Keeps a single static instance. Every intervalTimer + 2 seconds (7 by default), it asks each
 * factory machine to show its collect hint.
 */
using UnityEngine;

public class TutorialCollectMaterialHint : MonoBehaviour
{
    private static TutorialCollectMaterialHint _instance;
    public static TutorialCollectMaterialHint Instance { get { return _instance; } }


    public float intervalTimer = 5f;
    private float fTimer;


    private bool bSkipDestroy;
    void Awake()
    {
        // A second instance leaves the live one in place and marks itself, so its OnDestroy does
        // not clear the live one.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            return;
        }
        else
        {
            _instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnDestroy()
    {
        if (bSkipDestroy) return;

        _instance = null;
    }

    // Update is called once per frame
    
    
    void Update()
    {
        
        fTimer += Time.deltaTime;
        if(fTimer >= intervalTimer+2f)
        {
            for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
            {
                FactoryManager.Instance.factoryMachines[i].TutorialShowCollectHint();
            }
            // Resetting to 0 drops any time past the threshold.
            fTimer = 0f;
        }
        
    }
}
