/*
 * Keeps a string-keyed registry of arbitrary objects. AddReference throws if the key is already
 * present. GetObject returns the value only when it is a T, and otherwise returns default(T), such
 * as null for a missing class reference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lưu trữ tất cả object reference trong game!!!
/// </summary>
public class ObjectReferenceService : IService
{
    public Dictionary<string, object> loadedData = new Dictionary<string, object>();
    public void Init()
    {
    }
    public void AddReference<T>(string key, T _object)
    {
        loadedData.Add(key, _object);
    }
    public T GetObject<T>(string key)
    {
        foreach (var entry in loadedData)
        {
            if (string.Equals(key, entry.Key))
            {
                if (entry.Value is T)
                    return (T)entry.Value;
            }
        }
        return default(T);
    }
}
