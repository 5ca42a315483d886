/*
 * Polls the Horizontal and Vertical axes and the Run button each Update, and exposes them through
 * read-only properties. The controller reads these properties and assigns itself through
 * Controller.
 */
using UnityEngine;
public class MilkThirdPersonInput : MonoBehaviour
{
	protected Vector2 movementVector;
	protected bool run;
	
	protected MilkThirdPersonController controller;
	public MilkThirdPersonController Controller
	{
		get
		{
			return controller;
		}
		set
		{
			controller = value;
		}
	}
	
	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
    }

	protected virtual void Update()
	{
		movementVector.x = Input.GetAxisRaw("Horizontal");
		movementVector.y = Input.GetAxisRaw("Vertical");
        run = Input.GetButton("Run");
    }

	public Vector2 Movement{ get {return movementVector;}	}
	public bool Run{ get {return run;}	}
}
