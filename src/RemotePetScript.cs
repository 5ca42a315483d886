/// <summary>
/// A pet whose IsRemote always reports true.
/// </summary>
public class RemotePetScript : PetScript {

	public override bool IsRemote {
		get {
			return true;
		}
	}

}
