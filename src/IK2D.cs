/*
 * Bends a chain of transforms in the XY plane so its tip, this object, reaches Target. Awake
 * records bones from root to tip with their rest lengths, directions and rotations. Each
 * LateUpdate solves joint positions, optionally turns middle joints toward Pole, then writes
 * rotations and positions back. An out-of-reach target gives a straight chain, stretched when
 * isElastic is set; otherwise backward and forward passes repeat until the tip is within Delta or
 * Iterations run out.
 */
using UnityEngine;

namespace Magic.Visual
{
public class IK2D : MonoBehaviour
{
    public Transform Target;
    public Transform start;
    public Transform Pole;

    public int ChainLength = 2;
    [Header("Solver Parameters")]
    public int Iterations = 10;
    public float Delta = 0.01f;
    public bool isElastic = true;

    protected float[] BonesLength; //Target to Origin
    protected float CompleteLength;
    protected Transform[] Bones;
    protected Vector2[] Positions;
    protected Vector2[] StartDirectionSucc;
    protected Quaternion[] StartRotationBone;
    protected Quaternion StartRotationTarget;
    protected Quaternion StartRotationRoot;

    void Awake () {
        Init ();
    }

    void Init()
    {
		// ChainLength bones join ChainLength + 1 transforms; with 2, Bones holds grandparent,
		// parent and this object.
		Bones = new Transform[ChainLength + 1];
		Positions = new Vector2[ChainLength + 1];
		BonesLength = new float[ChainLength];
		StartDirectionSucc = new Vector2[ChainLength + 1];
		StartRotationBone = new Quaternion[ChainLength + 1];

		//Get Info
		if (Target == null) {
			// With no Target assigned, one is created at this object's position, so the chain
			// starts at rest.
			Target = new GameObject (gameObject.name + " Target").transform;
			Target.position = transform.position;
		}
		StartRotationTarget = Target.rotation;
        CompleteLength = 0;

        //Init data
        var current = this.transform;
        // Walks up parents, so index 0 is the root and the last index the tip; the tip's rest
        // direction points at Target and adds no length.
        for (int i = Bones.Length-1; i >= 0; i--)
        {
            Bones[i] = current;
            StartRotationBone[i] = current.rotation;

            if (i == Bones.Length - 1)
            {
                StartDirectionSucc[i] = Target.position - current.position;
            }
            else
            {
                StartDirectionSucc[i] = Bones[i + 1].position - current.position;
                BonesLength[i] = StartDirectionSucc[i].magnitude;
                CompleteLength += BonesLength[i];
            }

            current = current.parent;
        }

        StartRotationRoot = Bones[0].parent.rotation;
	}


    void LateUpdate()
    {
        ResolveIK();
    }

    private void ResolveIK() {
		for (int i = 0; i < Bones.Length; i++) {
			Positions[i] = Bones[i].position;
		}

		Vector2 targetPosition = Target.position;
		var rootBone = Bones[0].position;
		if ((targetPosition - (Vector2)rootBone).sqrMagnitude >= CompleteLength * CompleteLength) {

            if (isElastic)
            {
                // Elastic mode spreads joints evenly from start (the root bone when unset) to
                // target, stretching bones past their rest lengths.
                float distributionPercentage = 1.0f / (Positions.Length - 1);
                Vector3 startPos = start != null ? start.position : rootBone;
                for (int i = 0; i < Positions.Length; i++)
                {
                    Positions[i] = Vector2.Lerp(startPos, targetPosition, distributionPercentage * i);
                }
            }
            else
			{
				var direction = (targetPosition - Positions[0]).normalized;
				//Set everything after root
				for (int i = 1; i < Positions.Length; i++) {
					// Keeps the root and lays each bone at its rest length along the line to the
					// target.
					Positions[i] = Positions[i - 1] + direction * BonesLength[i - 1];
				}
			}
		} else {
			// Each pass pins the tip on the target and walks back, then walks forward from the
			// root, which is never moved, restoring every bone length.
			for (int j = 0; j < Iterations; j++) {

				//https://www.youtube.com/watch?v=UNoX65PRehA&feature=youtu.be&t=3m25s
				//Back
				for (int i = Positions.Length - 1; i > 0; i--) {
					if (i == Positions.Length - 1) {
						Positions[i] = Target.position;
                    }
                    else {
						Positions[i] = Positions[i + 1] + (Positions[i] - Positions[i + 1]).normalized * BonesLength[i];
					}
				}

				//Forward
				for (int i = 1; i < Positions.Length; i++) {
					Positions[i] = Positions[i - 1] + (Positions[i] - Positions[i - 1]).normalized * BonesLength[i - 1];
				}

				if ((Positions[Positions.Length - 1] - targetPosition).sqrMagnitude < Delta * Delta)
					break;
			}
		}

		//Move towards Pole
		if (Pole != null) {
			Vector3 polePosition = Pole.position;
			for (int i = 1; i < Positions.Length - 1; i++) {
				// The plane goes through the previous joint with its normal along
				// previous-to-next; pole and joint are projected onto it and the joint turned by
				// the angle between them.
				Plane plane = new Plane ((Vector3)(Positions [i + 1] - Positions [i - 1]), (Vector3)Positions [i - 1]);
				Vector2 projectedPole = (Vector2)plane.ClosestPointOnPlane (polePosition);
				float angle = Vector2.SignedAngle ((Vector2)plane.ClosestPointOnPlane (Positions [i]) - Positions [i - 1], projectedPole - Positions[i - 1]);
				Positions [i] = (Vector2)(Quaternion.AngleAxis (angle, plane.normal) * (Vector3)(Positions [i] - Positions [i - 1])) + Positions [i - 1];
			}
		}

		//Set Position & Rotation
		for (int i = 0; i < Positions.Length; i++) {

            if (i == Positions.Length - 1)
            {
                // The tip applies Target's rotation change since Awake on top of its own rest
                // rotation.
                Bones[i].rotation = Target.rotation * Quaternion.Inverse(StartRotationTarget) * StartRotationBone[i];

            }
            else
            {
                // Other bones turn by the rotation from their rest direction to the new direction
                // toward the next joint.
                Bones[i].rotation = Quaternion.FromToRotation(StartDirectionSucc[i], Positions[i+1] - Positions[i]) * StartRotationBone[i];
            }

			// Root-to-tip order rotates each parent before its child's world position is set;
			// assigning a Vector2 puts every bone at z 0.
			Bones[i].position = Positions[i];
		}

	}
}
}
