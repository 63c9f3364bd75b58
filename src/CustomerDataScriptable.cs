/*
 * Stores an editor-created array of customer entries, each pairing an avatar sprite with a Spine
 * skeleton data asset.
 */
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(fileName = "CustomerDataScriptable", menuName = "Inventory/Customer Data Scriptable", order = 1)]
public class CustomerDataScriptable : ScriptableObject
{
    public CustomerInfo[] customerInfos;
}

[System.Serializable]
public class CustomerInfo
{
    public Sprite avatar;
    public SkeletonDataAsset spine;
}
