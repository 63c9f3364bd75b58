/// <summary>
/// Requires one parameterless Init method that returns nothing.
/// </summary>
public interface IService
{
    void Init();
}
