/// <summary>
/// Lazily creates one T with its parameterless constructor on first Instance access and returns
/// that same object afterward.
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T _instance = null;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new T();
            }
            return _instance;
        }
    }
}
