/// <summary>
/// The pet of a local player, moved by this machine.
/// </summary>
public class LocalPetScript : PetScript
{
    public override bool IsRemote => false;
}
