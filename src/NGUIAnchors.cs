/// <summary>
/// Normalized NGUI anchor fractions: 0 is the left or bottom edge, 0.5 the center, and 1 the right
/// or top edge.
/// </summary>
public class NGUIAnchors
{
    #region Public consts

    public const float HorizontalCenter = 0.5f;
    public const float HorizontalLeft   = 0f;
    public const float HorizontalRight  = 1f;
    
    public const float VerticalBottom   = 0f;
    public const float VerticalCenter   = 0.5f;
    public const float VerticalTop      = 1f;
    #endregion Public consts
}
