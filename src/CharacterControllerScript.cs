/*
 * Drives a locally owned player character from keyboard input: Update reads keys into a movement
 * vector and a pending jump, then LateUpdate turns that state into Rigidbody velocity, a smoothed
 * facing rotation and Animator parameters. Only the instance with Mirror authority reads input or
 * moves; other copies only run the empty debug hook. Setting konamiCodeActivated starts a long
 * scripted coroutine that takes over the camera, audio and global time scale, and ordinary
 * movement and animation are suspended until it clears specialJump.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class CharacterControllerScript :  NetworkBehaviour
{
    /// <summary>
    /// Base ground speed; the crouch and sprint multipliers below scale it, e.g. sprinting gives 5
    /// * 1.75 = 8.75, and holding both keys gives 5 * 0.75 * 1.75 = 6.5625.
    /// </summary>
    [SerializeField] float MOVEMENT_SPEED_CONSTANT = 5f;
    [SerializeField] float WALK_SPEED_MODIFIER_CONSTANT = 0.8f;
    [SerializeField] float SPRINT_SPEED_MODIFIER_CONSTANT = 1.75f;
    [SerializeField] float CROUCH_SPEED_MODIFIER_CONSTANT = 0.75f;
    /// <summary>
    /// Below this many degrees of remaining turn, and with no movement key held, the character
    /// stops easing its rotation toward the target.
    /// </summary>
    [SerializeField] float deltaAngleToLerpThreshold = 1.0f;

    public float movementSpeedModifier = 1f;
    public float jumpVelocity = 5f;
    public float maxVelocity = 5f;
    public float acceleration = 0.5f;
    private Vector3 movement;
    private Quaternion targetRotation;
    /// <summary>
    /// Pending-jump flag: raised one frame after the key press by SetShouldJumpNextFrame, applied
    /// once in UpdatePlayerMovement, then cleared by UpdateAnimationState.
    /// </summary>
    [SerializeField] bool shouldJump = false;
    bool grounded = true;
    [SerializeField] Rigidbody rigidBody;
    [SerializeField] Animator animator;
    
    Camera mainCamera;
    [SerializeField] bool specialJump = false;
    public bool konamiCodeActivated = false;

    AudioSource audioSource;
    AudioClip specialJumpAudioClip;

    #region Movement Variables
    [Header("Animation Variables")]
    [SerializeField] float velocityLerpRate = 7.5f;
    [SerializeField] float velocityLerpRateCrouched = 10f;
    [SerializeField] float velocityLerpRateSprinting = 7.5f;
    [SerializeField] float movementPentaltyInAir = 0.4f;
    [SerializeField] float rotationLerpRate = 4f;
    [SerializeField] float isFallingVelocityThreshold = -0.25f;
    [SerializeField] float isLandingDistanceThreshold = 0.8f;
    #endregion
 
    // //##########################################// REGION: RUNTIME // ################################################ //
    #region runtime
 
    void Awake()
    {
        // Looked up here, so it replaces whatever was assigned in the inspector.
        rigidBody = GetComponent<Rigidbody>();
        specialJumpAudioClip = Resources.Load("LostHorizon", typeof(AudioClip)) as AudioClip;
        audioSource = GameObject.Find("AudioManager").GetComponent<AudioSource>();
    }
 
    void Start()
    {
        mainCamera = GetComponent<Player>().game.mainCamera;
        targetRotation = transform.rotation;
        // Time.timeScale is global, so this resets any slow motion left over from the special jump
        // for the whole game.
        Time.timeScale = 1f;
    }
 
    void Update()
    {
        DoDebug();
        if (!hasAuthority)
            return;
 
        HandleInputs();
    }

    void LateUpdate()
    {
        if (!hasAuthority)
            return;

        // konamiCodeActivated is set from outside and cleared every frame below, so it acts as a
        // one-frame trigger; the specialJump check stops a second trigger from restarting the
        // sequence while one is running.
        if (konamiCodeActivated && !specialJump)
        {
            specialJump = true;
            
            animator.SetBool("SpecialJump", true);
            animator.SetBool("ShouldJump", true);
            animator.SetFloat("MovementSpeed", 0f);

            StartCoroutine(HandleSpecialJump());
            shouldJump = false;
        }

        konamiCodeActivated = false;
        
        // Movement runs before animation so both see the same shouldJump value before
        // UpdateAnimationState clears it.
        if (!specialJump) {
            UpdatePlayerMovement();    
            UpdateAnimationState();
        }
    }
    #endregion
    // //##########################################\\ END REGION: RUNTIME \\############################################ //
 
 
    // //##########################################// REGION: INPUTS // #################################################### //
    #region inputs
 
    void HandleInputs()
    {
        // Input is ignored during the special jump, so movement stays at its last value but is not
        // applied.
        if (specialJump || konamiCodeActivated) {
            return;
        }

        movement = new Vector3(0f, 0f, 0f);

        // Opposite keys cancel, so holding A and D together gives 0; each axis is -1, 0 or 1.
        float xVal = (Input.GetKey("a") ? -1 : 0) 
            + (Input.GetKey("d") ? 1 : 0);
        float zVal = (Input.GetKey("s") ? -1 : 0) 
            + (Input.GetKey("w") ? 1 : 0);
        movement = new Vector3(xVal, 0f, zVal);
        // While a jump is already pending, no new press is detected.
        if (shouldJump) return;
        bool jump = Input.GetKeyDown("space");
        // A press only counts when grounded; the jump itself is deferred one frame via the
        // coroutine, and the flag is dropped here so it is not applied in this frame's LateUpdate.
        shouldJump = shouldJump || jump && isGrounded;
        if (shouldJump) {
             StartCoroutine(SetShouldJumpNextFrame());
        }
        shouldJump = false;
    }


    void UpdatePlayerMovement() {
        // Velocity is only steered while a key is held; with no input the Rigidbody keeps its
        // current horizontal velocity.
        if (movement.x != 0 || movement.z != 0) {
            targetRotation = Quaternion.LookRotation(movement);
            float facingAngleTemp = facingAngle;
            // Direction comes from facingAngle, so diagonals stay unit length: W+D gives yaw 45,
            // facingAngle 315, x = cos 315 ≈ 0.707, z = -sin 315 ≈ 0.707.
            float xVel = GetXComponent(facingAngleTemp) * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier 
                * (isCrouching ? CROUCH_SPEED_MODIFIER_CONSTANT : 1f) 
                * (isSprinting ? SPRINT_SPEED_MODIFIER_CONSTANT : 1f);
            float zVel = GetZComponent(facingAngleTemp) * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier
                * (isCrouching ? CROUCH_SPEED_MODIFIER_CONSTANT : 1f)
                * (isSprinting ? SPRINT_SPEED_MODIFIER_CONSTANT : 1f);
            // Vertical velocity is kept, so gravity and jumps are not damped by the lerp.
            Vector3 targetVelocity = new Vector3(xVel, rigidBody.velocity.y, zVel);
            float velocityLerpRateTemp = velocityLerpRate;
            if (isCrouching)
                velocityLerpRateTemp = velocityLerpRateCrouched;
            // Lerp factor is rate * deltaTime; at 60 fps and rate 7.5 that is 0.125 per frame, and
            // in the air 7.5 * 0.4 = 3 gives 0.05, so steering is weaker off the ground.
            rigidBody.velocity = Vector3.Lerp(rigidBody.velocity, 
                targetVelocity, 
                (isGrounded ? velocityLerpRateTemp : velocityLerpRateTemp * movementPentaltyInAir) * Time.deltaTime);
        }
        if (currentSpeed >= 0.5f || movement.x != 0 || movement.z != 0) {
            float deltaAngle = Quaternion.Angle(transform.rotation, targetRotation);
            
            // Keeps easing toward the target while input is held or the remaining turn is above
            // the threshold, otherwise holds the current rotation; turning is 25% slower in the
            // air.
            transform.rotation = deltaAngle >= deltaAngleToLerpThreshold || movement.x != 0 || movement.z != 0
                 ? Quaternion.Lerp(transform.rotation, 
                targetRotation, 
                (isGrounded ? rotationLerpRate : rotationLerpRate * 0.75f) * Time.deltaTime)
                : transform.rotation;
        }
        // Sets vertical velocity to jumpVelocity once, in the single frame shouldJump is true.
        rigidBody.velocity = shouldJump 
            ? new Vector3(rigidBody.velocity.x, jumpVelocity, rigidBody.velocity.z) 
            : rigidBody.velocity;
    }


    void UpdateAnimationState() 
    {
        if (specialJump) {
            return;
        }

        // Counts as moving if a key is held or horizontal speed is at least 0.5, so the walk
        // animation continues while the body coasts to a stop.
        bool moving = movement.x != 0 || movement.z != 0 || currentSpeed >= 0.5f;
        bool sprint = isSprinting;
        bool crouch = isCrouching;
        int direction = moving ? 0 : -1;
        
        // && binds tighter than ||, so this is grounded, or falling faster than the threshold
        // while close to the ground; distToGround returns -1 with nothing below, which is also
        // under the distance threshold.
        bool aboutToTouchGround = isGrounded || rigidBody.velocity.y < isFallingVelocityThreshold && distToGround < isLandingDistanceThreshold;
        Debug.Log("FallingVelocity: " + (Mathf.Round(rigidBody.velocity.y * 1000) / 1000) + " DistToGround: " + distToGround + " AboutToTouchGround: " + aboutToTouchGround);
        
        animator.SetBool("IsCrouching", crouch);
        animator.SetBool("IsSprinting", sprint);
        animator.SetInteger("MoveDirection", direction);
        animator.SetBool("ShouldJump", shouldJump);
        animator.SetBool("IsGrounded", isGrounded);
        animator.SetFloat("MovementSpeed", currentSpeed);
        animator.SetBool("AboutToTouchGround", aboutToTouchGround);

        // Clears the jump after it has been sent to the animator, which limits it to one frame.
        shouldJump = false;
    }

    /// <summary>
    /// Scripted sequence: hop, wait until grounded, then two slow-motion camera moves while the
    /// clip plays, an 8 second pause, a second orbit around a temporary pivot object, and finally
    /// restoring camera, parent, time scale and animator flags.
    /// </summary>
    IEnumerator HandleSpecialJump() {
        GameObject newObject = null;

        // Local helpers scale by deltaTime * 50, which at 50 fps makes the given amount roughly
        // per-frame.
        void LerpCamera(Vector3 dest, float lerpRate) {
            mainCamera.transform.localPosition = Vector3.Lerp(mainCamera.transform.localPosition, 
                dest, lerpRate * Time.deltaTime * 50);
        }

        void RotateCamera(float amount) {
            mainCamera.transform.Rotate(new Vector3(0,0,amount) * Time.deltaTime * 50);
        }

        void RotateNewObject(float amount) {
            newObject.transform.Rotate(new Vector3(0,amount,0) * Time.deltaTime * 50);
        }

        // Saved so the camera can be returned to its original parent at the end.
        var mainCameraTransformParent = mainCamera.transform.parent;

        mainCamera.transform.SetParent(transform);

        // Snapshot of the camera's local pose relative to the player, restored after each camera
        // move.
        var cameraPos = new Vector3(mainCamera.transform.localPosition.x,
            mainCamera.transform.localPosition.y, mainCamera.transform.localPosition.z);
        var cameraRot = new Quaternion(mainCamera.transform.localRotation.x, mainCamera.transform.localRotation.y, 
            mainCamera.transform.localRotation.z, mainCamera.transform.localRotation.w);
        
        // WaitForSeconds uses scaled time, so these waits stretch whenever timeScale is below 1.
        yield return new WaitForSeconds(0.9f);

        rigidBody.velocity = new Vector3(rigidBody.velocity.x, 5, rigidBody.velocity.z);

        yield return new WaitForSeconds(1f);

        // Polls every frame until the ground check succeeds; the sequence does not continue while
        // the character stays airborne.
        while (true) {
            Debug.Log("AAA IsGrounded: " + isGrounded);
            if (isGrounded) {
                animator.SetBool("IsGrounded", true);
                break;
            }
            yield return null;
        }

        animator.SetBool("StartFlare", true);

        yield return new WaitForSeconds(1f);

        Time.timeScale = 0.5f;
        audioSource.clip = specialJumpAudioClip;
        audioSource.volume = 0.5f;
        audioSource.Play();

        var adjustAmount = 3.6f;
        // The loop counts scaled deltaTime up to 3.6, which at timeScale 0.5 takes about 7.2 real
        // seconds.
        for (float t = 0.0f; t < adjustAmount; t += Time.deltaTime) {
            LerpCamera(new Vector3(0,0,0), 0.005f);

            yield return null;
        }

        animator.SetBool("HeadSpin", true);

        for (float t = 0.0f; t < adjustAmount; t += Time.deltaTime) {
            LerpCamera(cameraPos, 0.01f);
            RotateCamera(0.2f);

            yield return null;
        }

        animator.SetBool("HeadSpin", false);

        Time.timeScale = 1f;
        mainCamera.transform.localPosition = cameraPos;
        mainCamera.transform.localRotation = cameraRot;

        yield return new WaitForSeconds(8f); 

        Time.timeScale = 0.5f;

        // An empty pivot at the player's position; parenting the camera to it lets RotateNewObject
        // swing the camera around the character.
        newObject = new GameObject();
        newObject.transform.SetParent(transform);
        newObject.transform.position = transform.position;
        mainCamera.transform.SetParent(newObject.transform);

        // Restarts the same clip from the beginning at full volume.
        audioSource.volume = 1.0f;
        audioSource.Play();

        for (float t = 0.0f; t < adjustAmount; t += Time.deltaTime) {
            LerpCamera(new Vector3(0,0,0), 0.008f);
            RotateCamera(0.10f);

            yield return null;
        }

        for (float t = 0.0f; t < adjustAmount; t += Time.deltaTime) {
            RotateNewObject(0.25f);
            RotateCamera(-0.40f);

            yield return null;
        }

        Time.timeScale = 1f;
        
        // Reparenting to the player first makes the saved local pose mean the same thing as when
        // it was captured, before handing the camera back.
        mainCamera.transform.SetParent(transform);
        mainCamera.transform.localPosition = cameraPos;
        mainCamera.transform.localRotation = cameraRot;
        mainCamera.transform.SetParent(mainCameraTransformParent);
        
        Destroy(newObject);
        // Clearing this lets LateUpdate resume movement and animation and allows another trigger.
        specialJump = false;
        animator.SetBool("SpecialJump", false);
        animator.SetBool("StartFlare", false);
        animator.SetBool("HeadSpin", false);
    }

    IEnumerator SetShouldJumpNextFrame() {
        yield return null;
        shouldJump = true; 
    }
    
    void DoDebug() 
    {
    }
    #endregion
    // //##########################################\\ END REGION: INPUTS \\############################################ //
 
    // //##########################################// REGION: CHARACTER DATA // ############################################ //
    #region characterdata
 
    #region Queries
    public bool isSprinting {
        // Read straight from the keyboard, so these are only meaningful on the instance that owns
        // input.
        get {return Input.GetKey("left shift");}
    }
    public bool isCrouching {
        get {return Input.GetKey("left ctrl");}
    }
    public bool isGrounded {
        // Short downward ray from just above the pivot; both the hit and the grounded field must
        // be true.
        get {return Physics.Raycast(transform.position + new Vector3(0f, 0.025f, 0f), 
            new Vector3(0f, -0.05f, 0f), 0.1f) && grounded;}
    }
 
    /// <summary>
    /// Unit-circle components of an angle in degrees; paired with facingAngle's +270 offset, yaw 0
    /// (W) maps to x = 0, z = 1 and yaw 90 (D) to x = 1, z = 0.
    /// </summary>
    float GetXComponent(float angle, float radius=1f) {
        return radius * Mathf.Cos((angle % 360) * Mathf.PI / 180f);
    }

    float GetZComponent(float angle, float radius=1f) {
        return -radius * Mathf.Sin(angle * Mathf.PI / 180f);
    }
    #endregion
 
    #region Properties
    public float currentSpeed {
        get {
            // Horizontal speed only; vertical velocity is ignored so falling does not count as
            // moving.
            return Mathf.Sqrt(Mathf.Pow(rigidBody.velocity.x, 2) + Mathf.Pow(rigidBody.velocity.z, 2));
        }
    }
    public float facingAngle {
        get {
            return (targetRotation.eulerAngles.y + 270) % 360;
        }
    }
    public float distToGround {
        get {
            RaycastHit hit;
            if (Physics.Raycast(transform.position, -Vector3.up, out hit)) {
                return hit.distance;
            }
            // Sentinel for no ground found by the unlimited downward ray.
            return -1;
        }
    }
    #endregion
    #endregion
    // //##########################################\\ END REGION: CHARACTER DATA \\############################################ //
    
}
