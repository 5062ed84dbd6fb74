/// <summary>
/// Singleton save store whose Save does nothing and whose Load always returns an empty string.
/// MountCheck joins a mount and file name as "Mount:/File".
/// </summary>
public class SaveDataAccess : SingletonMonoBehaviour<SaveDataAccess>
{
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    string MountCheck(string MountName, string FileName)
    {
        string FilePath = string.Format("{0}:/{1}", MountName, FileName);
        return FilePath;
    }

    public void Save(string MountName, string FileName, string SaveStr)
    {
        return;
    }

    public string Load(string MountName, string FileName)
    {
        return "";
    }
}
