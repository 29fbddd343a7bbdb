// Final IK replacement: IK components and solvers keep their targets and weights; posing is plain.
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>
    /// Base of the solvers: how strongly the IK position applies.
    /// </summary>
    public class IKSolver
    {
        public float IKPositionWeight = 1f;

        public void SetIKPositionWeight(float weight) { IKPositionWeight = Mathf.Clamp01(weight); }
    }

    /// <summary>A limb's end point: its target and weights.</summary>
    public class IKEffector
    {
        public Transform target;
        public float positionWeight;
        public float rotationWeight;
    }

    /// <summary>Bends a limb toward a goal.</summary>
    public class IKConstraintBend
    {
        public Transform bendGoal;
        public float weight;
    }

    /// <summary>A limb's chain of bones.</summary>
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    /// <summary>
    /// The full-body biped solver: hand effectors, the right arm chain and the iteration count.
    /// </summary>
    public class IKSolverFullBodyBiped : IKSolver
    {
        public int iterations = 4;
        public IKEffector leftHandEffector = new IKEffector();
        public IKEffector rightHandEffector = new IKEffector();
        public FBIKChain rightArmChain = new FBIKChain();
    }

    /// <summary>
    /// Full-body biped IK on a character.
    /// </summary>
    public class FullBodyBipedIK : MonoBehaviour
    {
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        public IKSolver GetIKSolver() { return solver; }
    }

    /// <summary>The grounding solver's settings.</summary>
    public class Grounding
    {
        public float lowerPelvisWeight = 1f;
    }

    /// <summary>
    /// Plants a full-body biped's feet on the ground.
    /// </summary>
    public class GrounderFBBIK : MonoBehaviour
    {
        public float weight = 1f;
        public Grounding solver = new Grounding();
    }

    /// <summary>The look-at solver: its target and weight.</summary>
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
    }

    /// <summary>
    /// Turns a character's head and body toward a target.
    /// </summary>
    public class LookAtIK : MonoBehaviour
    {
        public IKSolverLookAt solver = new IKSolverLookAt();
    }
}
