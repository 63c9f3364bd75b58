/*
 * Shows tutorial pointer hands in the factory scene: a task hand over the first highlighted,
 * unfinished task pill while the order view is open, and an order hand when some unfinished order
 * task can be covered by the player's current materials. OnMaterialChanged decides which hand
 * should show. It runs from Start, from the material tracking callback registered with
 * TrackingService, and from Update whenever isViewOrder flips. Update then adjusts the task hand
 * each frame, such as hiding it under the material popup, and OnDisable hides both hands and drops
 * the tracking so OnEnable can add it back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialOrderHint : MonoBehaviour
{
    public GameObject tutorialTaskHand;
    public GameObject tutorialOrderHand;
    bool taskEnable;
    bool orderEnable;
    /// <summary>
    /// Last seen value of isViewOrder; Update compares the live flag against it to detect a switch
    /// of view.
    /// </summary>
    bool prevViewOrder;
    TrackingService trackingService;
    private void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        trackingService.AddTracking(ServiceCenter.Instance.playerData.material, OnMaterialChanged);
        // Runs once right away so the hands match the current state before any material change
        // arrives.
        OnMaterialChanged();
        prevViewOrder = ServiceCenter.Instance.playerData.isViewOrder;
    }

    /// <summary>
    /// Adds back the material tracking that OnDisable removed. On the first enable Start has not
    /// run yet, and Start adds it.
    /// </summary>
    private void OnEnable()
    {
        if (trackingService != null)
            trackingService.AddTracking(ServiceCenter.Instance.playerData.material, OnMaterialChanged);
    }

    // Update is called once per frame
    void Update()
    {
        if (prevViewOrder != ServiceCenter.Instance.playerData.isViewOrder)
        {
            // Called before prevViewOrder is updated, but OnMaterialChanged reads isViewOrder
            // directly, so it already works with the new view.
            OnMaterialChanged();
            prevViewOrder = ServiceCenter.Instance.playerData.isViewOrder;
        }

        if(prevViewOrder)
        {
            tutorialOrderHand.SetActive(false);
            if (FactorySceneUI.Instance.IsMaterialPopupShowing())
            {
                tutorialTaskHand.SetActive(false);
                return;
            }
            // When taskEnable is false the task hand keeps the state OnMaterialChanged gave it,
            // which is hidden.
            if(taskEnable)
            {
                tutorialTaskHand.SetActive(true);
                return;
            }
        }
        else
        {
            // Outside the order view only the task hand is forced off; the order hand keeps
            // whatever OnMaterialChanged decided.
            tutorialTaskHand.SetActive(false);
        }
    }

    private void OnDisable()
    {
        tutorialTaskHand.SetActive(false);
        tutorialOrderHand.SetActive(false);
        // Any exception from the removal is swallowed, so a null trackingService, as when the
        // object is disabled before Start ran, does not throw out of OnDisable.
        try
        {
            Debug.Log("Try to remove tracking on material. This is safe work.");
            trackingService.RemoveTracking(ServiceCenter.Instance.playerData.material, OnMaterialChanged);
        }
        catch
        {

        }
    }
    void OnMaterialChanged()
    {
        if (ServiceCenter.Instance.playerData.isViewOrder)
        {
            taskEnable = false;
            // Scans the children of taskContent except the last one; the first pill that is
            // active, has an active Highlight and no active FinishCheck2 gets the hand placed 0.2
            // units above it.
            for (int i = 0; i < FactorySceneUI.Instance.taskContent.childCount - 1; i++)
            {
                var taskPill = FactorySceneUI.Instance.taskContent.GetChild(i);
                if (taskPill.gameObject.activeInHierarchy && taskPill.Find("Highlight").gameObject.activeInHierarchy && !taskPill.Find("FinishCheck2").gameObject.activeInHierarchy)
                {
                    tutorialTaskHand.transform.position = taskPill.position + new Vector3(0, 0.2f, 0);
                    taskEnable = true;
                    break;
                }
            }
            if(taskEnable)
            {
                tutorialTaskHand.SetActive(true);
            }
            else
            {
                tutorialTaskHand.SetActive(false);
            }
            return;
        }
        // The order hand shows if any order has an unfinished task whose material needs are all
        // met.
        orderEnable = false;
        for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; i++)
        {
            var order = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
            for (int j = 0; j < order.factoryOrderTaskDatas.Count; j++)
            {
                var orderTask = order.factoryOrderTaskDatas[j];
                if (!orderTask.finished)
                {
                    var orderMaterials = orderTask.materials;
                    var hasEnoughMaterials = true;
                    for (int k = 0; k < orderMaterials.Length; k++)
                    {
                        // A zero need is skipped, and need k is compared with the player's
                        // material at the same index k. Example: needs {3, 0} against stock {2, 5}
                        // fail on index 0 because 3 > 2.
                        if(orderMaterials[k] > 0 && orderMaterials[k] > ServiceCenter.Instance.playerData.material.materials[k])
                        {
                            hasEnoughMaterials = false;
                            break;
                        }
                    }
                    if(hasEnoughMaterials)
                    {
                        orderEnable = true;
                        // This break leaves only the task loop; the order loop keeps running, but
                        // orderEnable cannot go back to false.
                        break;
                    }
                }
            }
        }
        if(orderEnable)
        {
            tutorialOrderHand.SetActive(true);
        }
        else
        {
            tutorialOrderHand.SetActive(false);
        }
    }
}
