using UnityEngine;

/// <summary>
/// Holds the factory's machines and garden upgrades; one live instance is reachable through
/// Instance.
/// </summary>
public class FactoryManager : MonoBehaviour
{
    public static FactoryManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// All 8 machines in material order, locked ones too.
    /// </summary>
    public FactoryMachine[] factoryMachines;
    /// <summary>
    /// The 4 garden upgrades; index is upgradeID - 1.
    /// </summary>
    public FactoryUpgrade[] factoryUpgrades;

    private static FactoryManager _instance;

    private void Awake()
    {
        _instance = this;
    }
}
