/// <summary>
/// Names of Unity input axes, kept in one place for axis queries.
/// </summary>
public class InputAxisName
{
    public const string HORIZONTAL = "Horizontal";
    public const string VERTICAL = "Vertical";
    public const string JUMP = "Jump";
    public const string MOUSE_X = "Mouse X";
    public const string MOUSE_Y = "Mouse Y";
}
