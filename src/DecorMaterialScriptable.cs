/*
 * Stores an editor-created list that maps a room number, defaulting to 1, to four postfix strings,
 * one for each theme index from 0 to 3.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DecorMaterialScriptable", menuName = "Inventory/Decor Material Scriptable", order = 1)]
public class DecorMaterialScriptable : ScriptableObject
{
    public List<DecorPostFix> decorPostFixs = new List<DecorPostFix>();
}

[System.Serializable]
public class DecorPostFix
{
    public int room = 1;
    public string theme0PostFix = "";
    public string theme1PostFix = "";
    public string theme2PostFix = "";
    public string theme3PostFix = "";
}
