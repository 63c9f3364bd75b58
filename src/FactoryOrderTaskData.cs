/*
 * One serializable order task: item ids, time, finished flag, materials.
 */
using System;

[Serializable]
public class FactoryOrderTaskData
{
    public string itemId = "";
    public string itemRealId = "";
    public string timeDate = "";
    public bool finished;
    public double[] materials = new double[8];
}
