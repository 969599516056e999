/// <summary>
/// A duelling figure. Each call plays its effect and returns how long it lasts, in seconds.
/// </summary>
public interface IFigure
{
	float ReleaseAttack();
	float ReleaseHit();
}
