/// <summary>
/// Holds Resources folder paths and file names as string constants. The Skeleton_ entries append a
/// subfolder to Skeleton, so Skeleton_Hero is "SpineModules/Hero/". Kf_TutuMnr extends it to
/// "SpineModules/Hero/Hero_Tutu/Tutu_SkeletonData".
/// </summary>
public class ResourcePath
{
    #region Resources 路徑

    public const string Prefab = "Prefab";
    public const string UIPrefab = "Prefab/UI/";
    public const string VFXPrefab = "Prefab/VFX/";

    public const string Skeleton = "SpineModules/";
    public const string Skeleton_quanoRex = Skeleton + "quanoRex/";
    public const string Skeleton_CHPic = Skeleton + "CHPic/";
    public const string Skeleton_Hero = Skeleton + "Hero/";
    public const string Skeleton_Monster = Skeleton + "Monster/";
    public const string Skeleton_Others = Skeleton + "Others/";
    public const string Skeleton_Summon = Skeleton + "Summon/";
    public const string Skeleton_VFX = Skeleton + "VFX/";

    public const string BGAtlas = "Atlas/";

    public const string quanoRex = "Image/quanoRex/";

    public const string BGM = "Audio/BGM/";

	public const string Json = "Json/";
	public const string Data = "Data/";
	public const string TotleFileName = "DataList";

	/// <summary>
	/// This is a full path to a file and has no trailing slash, unlike the folder entries that end
	/// in "/".
	/// </summary>
	public const string Language = "Lang/Language";
	
	#endregion Resources 路徑
}
