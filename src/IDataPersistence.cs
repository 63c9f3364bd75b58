/// <summary>
/// Lets an object save all its data in one call.
/// </summary>
public interface IDataPersistence
{
    void SaveAll();
}
