/*
 * Stores an editor-created list that pairs a machine id, defaulting to 1, with a float factor,
 * defaulting to 1.0; it holds data only.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradeFactoryToMachine", menuName = "Inventory/Upgrade Factory ToMachine Scriptable", order = 1)]
public class UpgradeFactoryToMachine : ScriptableObject
{
    public List<FactoryMachineFactor> factoryMachineFactors = new List<FactoryMachineFactor>();
}

[System.Serializable]
public class FactoryMachineFactor
{
    public int machineID = 1;
    public float factor = 1.0f;
}
