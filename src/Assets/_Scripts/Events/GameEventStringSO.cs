/// <summary>
/// Event channel passing a string; Escena prints the one keyed Modal.
/// </summary>
public class GameEventStringSO : GameEventSO<string>
{
}
