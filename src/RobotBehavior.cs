/*
 * Moves a robot on a grid one queued command at a time. Each public method only records a command
 * string, and Update carries it out over later frames. Moves and turns are animated across frames,
 * while obstacle and objective checks are single raycasts. Is_busy stays true from the moment a
 * command is queued until Update clears it, so a caller can queue a command, wait on Is_busy and
 * then read the check results.
 */
using UnityEngine;
using UnityEngine.UI;

public class RobotBehavior : MonoBehaviour 
{
	public float cell_size = 1f;
	/// <summary>
	/// Multiplies the speeds set in the inspector, both in Start and in Update_sim_spd.
	/// </summary>
	public int simulation_speed = 1;
	private int move_ammount = 1;
	public float lin_speed = 1f;
	public float ang_speed = 1f;
	private bool busy;
	private bool collided = false;
	private bool obstacle_ahead;

	private bool objective_bellow;

    /// <summary>
    /// The pending or running command, consumed in Update; an empty string means idle.
    /// </summary>
    private string cmd;
    private Vector3 start;
    private Vector3 end;
    private Vector3 distance;
    private Quaternion from;
    private Quaternion to;
    public Text collided_text;

    private float startTime;
    private float journeyLength;
    /// <summary>
    /// Hold the speeds as scaled in Start, so Update_sim_spd rescales from these values rather than
    /// compounding earlier changes.
    /// </summary>
    public float base_lin_speed = 0;
	public float base_ang_speed = 0;
	private Quaternion initial_rotation;
	private Vector3 initial_position;
	// Start is called before the first frame update
	void Start() {
		initial_rotation = transform.rotation;
		initial_position = transform.position;

		cmd = "";

		busy = false;

		obstacle_ahead = false;

		lin_speed = simulation_speed * lin_speed;
		ang_speed = simulation_speed * ang_speed;

		base_ang_speed = ang_speed;
		base_lin_speed = lin_speed;
	}

    void OnCollisionEnter(Collision hit){
		// Only objects named exactly Wall or Box set the flag; other contacts are logged but
		// ignored.
		if(hit.transform.gameObject.name == "Wall" || hit.transform.gameObject.name == "Box"){
			collided = true;
		}

        Debug.Log("Colidiiu!!");
    }

	public void Reset_state(){
		cmd = "reset";
	}

	public void Move_straight(int ammount){
        move_ammount = ammount;
        cmd = "move";
	}

	public void Has_obstacle(){
		cmd = "has_obstacle";
	}

	public bool Has_obstacle_ahead(){
		return obstacle_ahead;
	}

	public void Check_objective(){
		cmd = "check_objective";
	}

	public bool Check_objective_bellow(){
		return objective_bellow;
	}

	public void Rotate_left(){
		cmd = "rotate_left";
	}

	public void Rotate_right(){
		cmd = "rotate_right";
	}

	/// <summary>
	/// Also true for a command that is queued but not yet started, which covers the gap before the
	/// next Update picks it up.
	/// </summary>
	public bool Is_busy(){
		return busy || cmd != "";
	}

	public void Update_sim_spd(int spd){
		simulation_speed = spd;
		// Example: with base_lin_speed 1 and spd 3, lin_speed becomes 3.
		lin_speed = simulation_speed * base_lin_speed;
		ang_speed = simulation_speed * base_ang_speed;
	}

	// Update is called once per frame
	void Update() {

		// A reset is honoured only while no animation is running; it restores the pose captured in
		// Start and clears the collision flag and text.
		if(cmd == "reset" && busy == false){
			transform.rotation = initial_rotation;
			transform.position = initial_position;

			collided_text.enabled = false;
			collided = false;

			busy = false;
			cmd = "";

			obstacle_ahead = false;
			Debug.Log("Reseted!");

			return;
		}


		// The starting branches run only when not busy, so a command's targets are fixed once and
		// kept for the whole animation.
		if(cmd == "move" && busy == false){
            start = transform.position;
            end = start + transform.forward*move_ammount*cell_size;

            startTime = Time.time;
            journeyLength = Vector3.Distance(start, end);

			busy = true;
		}
		else if(cmd == "rotate_left" && busy == false){
				from = transform.rotation;
				// Turning is a 90 degree yaw about the Y axis, negative for left.
				to = from * Quaternion.Euler(0, -90, 0);
				busy = true;
		}
		else if(cmd == "rotate_right" && busy == false) {
				from = transform.rotation;
				to = from * Quaternion.Euler(0, 90, 0);
				busy = true;
		}
		else if(cmd == "has_obstacle" && busy == false){
			busy = true;
		}
		else if(cmd == "check_objective" && busy == false){
			busy = true;
		}

		// Once a wall or box has been hit, nothing past this point runs, so no command advances
		// and the warning stays shown.
		if(collided){
			collided_text.enabled = true;
			return;
		}


		if(busy && cmd == "move") {
            // Progress depends on time since start rather than frame count, so with 2 cells of
            // size 1 and lin_speed 2, fracJourney is 0.5 after half a second and 1 after one
            // second.
            float fracJourney = ((Time.time - startTime) * lin_speed) / journeyLength;
            transform.position = Vector3.Lerp(start, end, fracJourney);

			if(fracJourney >= 1f){
                // Snapping to the end removes any overshoot from the last frame.
                transform.position = end;
				busy = false;
				cmd = "";
			}
			
		}
		else if(busy && (cmd == "rotate_right" || cmd == "rotate_left")) {
                // ang_speed is in degrees per second.
                float stepA = ang_speed * Time.deltaTime;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, to, stepA);

				// Within 0.01 degrees the turn snaps to the exact target, so repeated turns do not
				// accumulate error.
				if(Quaternion.Angle(transform.rotation, to) < 0.01f){
					transform.rotation = to;
					busy = false;
					cmd = "";
				}
		}
		else if (busy && cmd == "has_obstacle"){
			RaycastHit hit;
			// Only colliders on layer 0 are hit.
			int layerMask = 1<<0;

			// The ray looks 2 units ahead of the robot's own forward direction.
			if(Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out hit, 2f, layerMask))
			{
				obstacle_ahead = true;
			}
			else
			{
				obstacle_ahead = false;
			}

			busy = false;
			cmd = "";

			return;


		}
		else if(busy && cmd == "check_objective") {
			RaycastHit hit;
			int layerMask = 1<<0;

			// The ray looks 1 unit straight down, and the tile counts as the objective when its
			// material instance has that exact name.
			if(Physics.Raycast(transform.position, -Vector3.up, out hit, 1f, layerMask))
			{
				objective_bellow = hit.collider.gameObject.GetComponent<MeshRenderer>().material.name == "objetivo (Instance)";
			}
			else {
				objective_bellow = false;
			}

			busy = false;
			cmd = "";
		}
	}
}
