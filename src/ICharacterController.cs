/// <summary>
/// Exposes a read-only Speed that character controllers must provide.
/// </summary>
public interface ICharacterController
{
    float Speed { get; }
}
