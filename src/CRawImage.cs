/// <summary>
/// A screen script with no members beyond Singleton's GetInst.
/// </summary>
public class CRawImage : Singleton<CRawImage>
{
}
