/// <summary>
/// Sealed concrete subclass of QMr.Ctl that adds no members.
/// </summary>
public sealed class Ctl : QMr.Ctl
{
}
