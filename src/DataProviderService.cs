/*
 * Loads game data as JSON into an in-memory dictionary under each mapping's key, and writes it
 * back beneath Application.persistentDataPath/DataGame. A single-data load reads one stored file.
 * On first run it creates that file from a Resources text asset or a default-constructed T, and it
 * records the mapping so SaveAll can rewrite the file later. A multiple-data load reads every json
 * file in a folder into a List<T>, seeding the folder from Resources on first run. Init should run
 * before any load, since it creates the DataGame folder that the writers need.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

/// <summary>
/// 3 loại được phục vụ : data mutiple, data single , data lưu trữ trong 1 doc
/// </summary>
public class DataProviderService : IDataService, IService, IDataPersistence
{
    /// <summary>
    /// Values are a T for single data and a List&lt;T&gt; for multiple data. Dictionary.Add throws
    /// on a repeated key, so each mapping key can be loaded only once.
    /// </summary>
    public Dictionary<string, object> loadedData = new Dictionary<string, object>();
    /// <summary>
    /// Only mappings loaded through LoadSingleData are added here, and SaveAll walks this list.
    /// </summary>
    List<DataMapping> mappingList = new List<DataMapping>();
    public void Init()
    {
        JsonSerializerSettings loadSetting = new JsonSerializerSettings()
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        };
        mappingList = new List<DataMapping>();
        CreateStoredFolder();
    }

    void CreateStoredFolder()
    {
        // This is the same prefix GetPath adds, so every stored path resolves inside this folder.
        string folderPath = Application.persistentDataPath + "/DataGame";
        if (!File.Exists(folderPath))
            Directory.CreateDirectory(folderPath);
    }
    /// <summary>
    /// Scans all entries instead of indexing by key. It returns default(T) when the key is absent
    /// or its value is not a T, for example when a list entry is requested as a single type.
    /// </summary>
    public T GetSingleData<T>(string key)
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
    public void LoadSingleData<T>(DataMapping mapping)
    {
        string json = "";
        // storedPath is relative, so a storedPath of "player" becomes
        // <persistentDataPath>/DataGame/player.json.
        string path = mapping.storedPath.GetPath() + ".json";

        Debug.Log(path);
        if (!File.Exists(path))
        {//dont have yet
            // With an empty defaultPath the seed JSON comes from a freshly constructed T, which
            // requires T to have a public parameterless constructor.
            if (mapping.defaultPath == "")
            {
                Debug.Log(mapping.storedPath);
                json = JsonConvert.SerializeObject(System.Activator.CreateInstance<T>());
            }
            else json = Resources.Load<TextAsset>(mapping.defaultPath).text;

            // The seed JSON is written out at once, so the next launch takes the read branch
            // instead.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(json);
            }
        }
        else // already have
        {
            using (StreamReader sr = new StreamReader(path))
            {
                json = sr.ReadToEnd();
            }
        }

        // For reference types, the object stored here is the one GetSingleData hands out, so
        // changes made through it are what SaveAll later writes.
        loadedData.Add(mapping.key, JsonConvert.DeserializeObject<T>(json));
        mappingList.Add(mapping);
    }
    /// <summary>
    /// Uses the same linear lookup as GetSingleData, but for List&lt;T&gt;. It returns null when
    /// the key is missing or holds another type.
    /// </summary>
    public List<T> GetDataArray<T>(string key, List<T> def = null)
    {
        foreach (var entry in loadedData)
        {
            if (string.Equals(key, entry.Key))
            {
                if (entry.Value is List<T>)
                    return (List<T>)entry.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Lấy nguyên folder chứa T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="mapping"></param>
    public void LoadMultipleData<T>(DataMapping mapping)
    {
        string path = mapping.storedPath.GetPath();
        List<T> dataArr = new List<T>();
        // Only the folder's existence decides first run, so an existing but empty folder yields an
        // empty list.
        if (!Directory.Exists(path))
        {//that mean dont have yet!
            // Each TextAsset under defaultPath is copied to <name>.json and parsed from the same
            // text, so the in-memory list matches the files just written.
            TextAsset[] textAssets = Resources.LoadAll<TextAsset>(mapping.defaultPath);

            Directory.CreateDirectory(path);
            for (int i = 0; i < textAssets.Length; i++)
            {
                using (StreamWriter sw = new StreamWriter(path + "/" + textAssets[i].name + ".json"))
                {
                    sw.Write(textAssets[i].text);
                }
                dataArr.Add(JsonConvert.DeserializeObject<T>(textAssets[i].text));
            }
        }
        else // already have
        {
            var dir = new DirectoryInfo(path);
            // Only *.json files are read; any other files in the folder are ignored.
            FileInfo[] files = dir.GetFiles("*.json");

            foreach (FileInfo f in files)
            {
                using (StreamReader sr = new StreamReader(f.FullName))
                {
                    dataArr.Add(JsonConvert.DeserializeObject<T>(sr.ReadToEnd()));
                }
            }
        }
        // This list is not added to mappingList, so SaveAll does not write it back.
        loadedData.Add(mapping.key, dataArr);
    }

    /// <summary>
    /// Saves every data loaded as single data to its json file in Application.persistentDataPath/DataGame.
    /// </summary>
    public void SaveAll()
    {
        for (int i = 0; i < mappingList.Count; i++)
        {
            // Serializes whatever object currently sits under the key, so in-place changes are
            // saved. StreamWriter(path) replaces the previous file contents.
            object data = loadedData[mappingList[i].key];
            string json = JsonConvert.SerializeObject(data);
            string path = mappingList[i].storedPath.GetPath() + ".json";
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(json);
            }

            if (!File.Exists(path))
            {
                json = JsonConvert.SerializeObject(data);
                using (StreamWriter sw = new StreamWriter(path))
                {
                    sw.Write(json);
                }
            }
        }
    }
}

public static class FileExtension
{
    public static string GetPath(this string path)
    {
        // Joins the parts with plain '/' concatenation. A path holding subfolders such as "a/b"
        // needs those folders to exist before writing.
        return Application.persistentDataPath + "/DataGame/" + path;
    }
    public static string GetString(this Vector3 vector3)
    {
        // Writes each axis with five decimals; for example, (1, 2.5, 0) becomes
        // "(1.00000,2.50000,0.00000)" with the current culture's decimal mark.
        return "(" + vector3.x.ToString("0.00000") + "," + vector3.y.ToString("0.00000") + "," + vector3.z.ToString("0.00000") + ")";
    }
}

/// <summary>
/// key names the dictionary entry, defaultPath is the Resources path of the seed data, and
/// storedPath is the location relative to the DataGame folder.
/// </summary>
public struct DataMapping
{
    public string key;
    public string defaultPath;
    public string storedPath;
    public DataMapping(string key, string defaultPath, string storedPath)
    {
        this.key = key;
        this.defaultPath = defaultPath;
        this.storedPath = storedPath;
    }
}
