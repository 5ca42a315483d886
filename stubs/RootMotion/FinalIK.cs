// Stand-in for RootMotion Final IK (outside library): the IK components keep their settings and solve nothing.
using UnityEngine;

namespace RootMotion
{
    /// <summary>
    /// This stub leaves SolverManager empty, so no IK component solves anything, unlike Final IK,
    /// which updates its solver.
    /// </summary>
    public class SolverManager : MonoBehaviour
    {
    }
}

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public float IKPositionWeight = 1f;
    }

    public class IKEffector
    {
        public Transform target;
        public float positionWeight;
        public float rotationWeight;
    }

    public class IKSolverFullBodyBiped : IKSolver
    {
        public int iterations = 4;
        public IKEffector leftHandEffector = new IKEffector();
        public IKEffector rightHandEffector = new IKEffector();
    }

    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
    }

    public class FullBodyBipedIK : SolverManager
    {
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }

    public class LookAtIK : SolverManager
    {
        public IKSolverLookAt solver = new IKSolverLookAt();
    }

    public class Grounding
    {
        public enum Quality
        {
            Fastest,
            Simple,
            Best
        }

        public Quality quality = Quality.Best;
    }

    public abstract class Grounder : MonoBehaviour
    {
        public float weight = 1f;
        public Grounding solver = new Grounding();
    }

    public class GrounderFBBIK : Grounder
    {
    }

    public class GrounderQuadruped : Grounder
    {
    }
}
