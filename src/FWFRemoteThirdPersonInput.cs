/// <summary>
/// Input component for a remote player whose empty Update reads no local input.
/// </summary>
public class FWFRemoteThirdPersonInput : MilkThirdPersonInput
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Update()
	{
	}
}
