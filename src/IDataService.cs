/// <summary>
/// A service that returns keyed data and loads data by DataMapping.
/// </summary>
public interface IDataService : IService
{
    T GetSingleData<T>(string key);
    void LoadSingleData<T>(DataMapping mapping);
}
