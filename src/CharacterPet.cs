/*
 * Exposes the first child Animator through the Animator property, and outside a stage deactivates
 * the object holding the child GrounderQuadruped so its leg grounding does not run.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class CharacterPet : MonoBehaviour
{
    public Animator Animator
    {
        get
        {
            return anim;
        }
    }

    private Animator anim;

    public GameObject CollarSocket;
    public GameObject TagSocket;

    [Header("Head Size Parameters")]
    public GameObject Head;
    public GameObject CollarScale;

    private GrounderQuadruped grounder;

    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        grounder = GetComponentInChildren<GrounderQuadruped>();

        // Disable legs when there is no stage
        if (grounder != null && !BaseStageScript.HasInstance)        
        {
            grounder.gameObject.SetActive(false);
        }
    }
}
