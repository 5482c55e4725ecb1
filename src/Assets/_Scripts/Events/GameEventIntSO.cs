/// <summary>
/// Event channel whose listeners receive an int on each raise.
/// </summary>
public class GameEventIntSO : GameEventSO<int>
{
}
