/// <summary>
/// Type of the source file of an ElvoriaGameObject.
/// </summary>
public enum FileType
{
	UNKNOWN,
	FGO,
	OBJ,
	FBX,
	PNG
}
