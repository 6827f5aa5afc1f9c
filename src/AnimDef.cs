/*
 * Drives a goalkeeper Animator from mouse clicks: each click is raycast onto the vertical plane at
 * the keeper's starting depth, and a hit inside the goal mouth resets the keeper and calls
 * startPlunge. startPlunge maps the point to a grid cell, initializes every GoalkeeperAnimation
 * with the Animator and picks one candidate at random. Play starts that state and a Move coroutine
 * that carries the root until impact and then eases it back. Update returns to Idle near the end
 * of any clip and pins the keeper to initialPos while Idle. The R key toggles the master time
 * multiplier between full speed and slow motion.
 */
using UnityEngine;
using System.Collections;
using Soccer.Goalkeeper;

public class AnimDef : MonoBehaviour {

	public GoalkeeperAnimation[] animsData;
	/// <summary>
	/// Pairs a clip with the root offset, playback speed and mirror flag used for one plunge;
	/// startPlunge keeps a fixed 16-slot array of these for each reach window.
	/// </summary>
	struct AnimData
	{
		public GoalkeeperAnimation anim;
		public Vector2 deltaMovement;
		public float speed;
		public bool mirrored;
	}

	public Vector3 initialPos;
	public Vector2 goalSize;

	public float goalOffsetY;
	public float goalOffsetZ;

	public Camera cameras;
	public Animator animator;

	public Vector3[,] squares;

	[HideInInspector]
	public bool started;
	[HideInInspector]
	public int prevAnimation;

	public Transform gridTrans;

	[HideInInspector]
	public int prevAnimTime;

	public int windowHeight = 350;
	public int windowWidth = 250;
	[HideInInspector]
	public Rect windowRect;


	[HideInInspector]
	public float hitTime;

	void Start () {
		started = true;
		prevAnimation = 0;

		// A zero initialPos is treated as unset, so the scene placement is used instead; a start
		// exactly at the origin cannot be expressed this way.
		if(initialPos == Vector3.zero)
			initialPos = transform.position;

		transform.position = initialPos;

		animator = GetComponent<Animator> ();
		animator.Play ("Idle");
	}

	void Update()
	{
		AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

		// Any state, Idle included, is restarted as Idle once 90% of its normalized time has
		// passed, so a plunge never holds its last frame.
		if(state.normalizedTime >= 0.9f)
			animator.Play ("Idle");

		// Resetting the position every frame while Idle undoes the root offset that Move applied
		// during the last plunge.
		if(state.IsName("Idle"))
		{
			transform.position = initialPos;
		}

        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = cameras.ScreenPointToRay(Input.mousePosition);

            // Plane facing +Z through the keeper's starting depth, so the click ray hits it where
            // the shot crosses that depth.
            Plane plane = new Plane(Vector3.forward, new Vector3(0, 0, initialPos.z));
            float dist = 0;

			if(plane.Raycast(ray, out dist))
			{
				Vector3 target = ray.GetPoint(dist);

				// Accepts only points inside a 7.32-wide, 2.44-high mouth centred on x = 0 and
				// starting at y = 0; for example (1, 1.2) starts a plunge and (4, 1) is ignored.
				if(target.x < 3.66f && target.x > -3.66f && target.y > 0 && target.y < 2.44f)
				{
					transform.position = initialPos;
					startPlunge(target, hitTime);
				}
			}
        }

		if(Input.GetKeyDown(KeyCode.R))
		{
			// Toggle: any multiplier below 1 goes back to full speed, otherwise time is slowed to
			// 5%.
			if(TimeManager.Instance.MasterSource.TimeMultiplier < 1.0f)
			{
				TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
			}
			else
			{
				TimeManager.Instance.MasterSource.TimeMultiplier = 0.05f;
			}
		}
	}

	void startPlunge (Vector3 position, float hitTime)
	{
		AnimData[] leftWindowAnimations 	= new AnimData[16];
		int leftWindowAnimationCount 		= 0;

		AnimData[] rightWindowAnimations 	= new AnimData[16];
		int rightWindowAnimationCount 		= 0;

		AnimData[] averageWindowAnimations	= new AnimData[16];
		int averageWindowAnimationCount 	= 0;
		
		GKCellColumn column;
		GKCellRow 	row;
		Vector2 	pointGK;
		bool 		inside;
				
		// Converts the world target into a grid column and row relative to this transform.
		GoalkeeperUtils.WorldToGrid(this.transform, position, true, out column, out row, out pointGK, out inside);

		float time = hitTime;

		leftWindowAnimationCount 	= 0;
		rightWindowAnimationCount 	= 0;
		averageWindowAnimationCount = 0;

		GoalkeeperAnimation anim;
		for(int i = 0; i < animsData.Length; ++i)
		{
			anim = animsData[i];
			anim.Initialize(animator);
		}

		// Priority: the left window wins whenever it has any candidate, then right, then average;
		// Random.Range with int arguments excludes the upper bound, so the index stays below the
		// count.
		if(leftWindowAnimationCount > 0)
		{
			AnimData animData = leftWindowAnimations[Random.Range(0, leftWindowAnimationCount)];
			Play(animData.anim, animator, time, animData.deltaMovement, animData.speed, animData.mirrored);
		} 
		else if(rightWindowAnimationCount > 0)
		{
			AnimData animData = rightWindowAnimations[Random.Range(0, rightWindowAnimationCount)];
			Play(animData.anim, animator, time, animData.deltaMovement, animData.speed, animData.mirrored);
		}
		else if(averageWindowAnimationCount > 0)
		{
			AnimData animData = averageWindowAnimations[Random.Range(0, averageWindowAnimationCount)];
			Play(animData.anim, animator, time, animData.deltaMovement, animData.speed, animData.mirrored);
		}
	}

	public void Play (GoalkeeperAnimation anim, Animator animator, float impactTime, Vector2 deltaMovement, float speed, bool mirrored)
	{
		animator.speed = speed;
		// Starts the mirrored or plain state hash on layer 0 at normalized time 0; Update(0)
		// applies that first pose at once, before the coroutine begins moving the root.
		animator.Play (mirrored ? anim.nameHashMirrored : anim.nameHash, 0, 0);
		animator.Update(0);
		
		StartCoroutine(Move(animator, impactTime, anim.duration, deltaMovement, speed));
	}
	
	private IEnumerator Move (Animator animator, float impactTime, float duration, Vector2 deltaMovement, float speed)
	{
		Transform root = animator.transform;
		// Phase one is a constant velocity that covers deltaMovement in impactTime; for example
		// (2, 1) over 0.5 s gives (4, 2) per second, converted from the root's local axes to world
		// space.
		Vector3 velocity = deltaMovement/impactTime;
		velocity = root.TransformVector(velocity);
		
		float t = impactTime;
		while(t > 0)
		{
			yield return null;
			float dt = TimeManager.deltaTime;
			// The step is taken before t is reduced, so the final frame can carry the root
			// slightly past deltaMovement.
			root.position += velocity * dt;
			t -= dt;
		}
		
		// Phase two takes the clip time left after impact, capped at 0.1666; for example duration
		// 1.2, impactTime 0.5 and speed 2 give 0.2, which is capped to 0.1666. If the result is
		// zero or less, the loop below does not run.
		t = duration - (impactTime * speed);
		t = Mathf.Min(0.1666f, t);
		float deceleration = t;
		// Only the vertical part of deltaMovement is undone, which brings the keeper back to its
		// starting height while the sideways offset stays.
		velocity = new Vector2(0, -deltaMovement.y)/t;
		velocity = root.TransformVector(velocity);
		
		while(t > 0)
		{
			yield return null;
			// t/deceleration falls from 1 to 0, so animator speed eases from the plunge speed back
			// to 1 by the end of this phase.
			animator.speed = Mathf.Lerp(1f, speed, t/deceleration);
			float dt = TimeManager.deltaTime;
			root.position += velocity * dt;
			t -= dt;
		}
	}
}
