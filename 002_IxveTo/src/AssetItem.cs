/// <summary>One downloaded asset as the local asset database records it.</summary>
public class AssetItem
{
    public string AssetID;
    public string Name;
    public string Version;
    public string BundleName;
}
