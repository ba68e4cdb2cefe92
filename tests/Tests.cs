/*
 * Tests drive one live player loop from outside, so all of them share one scene, one frame counter
 * and one server. Keys go into Program.typed and are awaited by frame count. Commands are raw
 * ASCII ending in '!', and each answer is one poll followed by one receive of at most 64 bytes.
 * Robot state is checked through the Program.Screen text rather than through the objects.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The player loop of the start runs on a thread; each test loads the scene "Maze" anew with key R and
// talks to its server as a robot program would.
public class Tests : IDisposable {
	private TcpClient client;

	/// <summary>
	/// A static constructor runs once, so a single loop thread serves every test.
	/// </summary>
	static Tests() {
		new Thread(Program.Run) { IsBackground = true }.Start();
	}

	public Tests() {
		Key('r');
		client = Connect();
	}

	public void Dispose() {
		client.Close();
	}

	// Types a key and waits for the end of the frame that takes it.
	private static void Key(char key) {
		int frame = Program.frame;
		Program.typed.Enqueue(key);
		// Two frames are needed because the key may arrive just after this frame drained the
		// queue: read 5, the current frame ends at 6, and the next one takes the key and ends at
		// 7.
		while(Program.frame < frame + 2){
			Thread.Sleep(10);
		}
	}

	private static TcpClient Connect() {
		for(int tries = 0; ; tries++){
			try {
				return new TcpClient("127.0.0.1", 1234);
			}
			catch(SocketException) when (tries < 100) {
				Thread.Sleep(50);
			}
		}
	}

	private void Send(string command) {
		client.Client.Send(Encoding.ASCII.GetBytes(command));
	}

	private string Ask(string command) {
		Send(command);
		Assert.True(Replies_within(10), "no reply to " + command);
		byte[] reply = new byte[64];
		return Encoding.ASCII.GetString(reply, 0, client.Client.Receive(reply));
	}

	private bool Replies_within(double seconds) {
		// Poll takes microseconds and is also true once the peer has closed.
		return client.Client.Poll((int)(seconds * 1000000), SelectMode.SelectRead);
	}

	[Fact]
	public void Move_goes_cells_ahead() {
		Assert.Equal("moved", Ask("move_straight 1!"));
		Assert.StartsWith("robot (0.0, 0.3, 1.0) heading 0 |", Program.Screen());
	}

	[Fact]
	public void Turns_right_and_left() {
		Assert.Equal("rotated right", Ask("rotate_right!"));
		Assert.StartsWith("robot (0.0, 0.3, 0.0) heading 90 |", Program.Screen());
		Assert.Equal("rotated left", Ask("rotate_left!"));
		Assert.StartsWith("robot (0.0, 0.3, 0.0) heading 0 |", Program.Screen());
	}

	[Fact]
	public void Obstacle_sensor_sees_the_wall_within_two_units() {
		// The wall's near face is at z 2.4, so it is 2.4 away from z 0 and 1.4 away from z 1.
		Assert.Equal("False", Ask("has_obstacle!"));
		Ask("move_straight 1!");
		Assert.Equal("True", Ask("has_obstacle!"));
	}

	[Fact]
	public void Objective_sensor_sees_the_objective_tile_below() {
		Assert.Equal("False", Ask("check_objective!"));
		Ask("move_straight 1!");
		// Heading 90 faces +x, which leads from (0, 1) to the objective at (1, 1).
		Ask("rotate_right!");
		Ask("move_straight 1!");
		Assert.Equal("True", Ask("check_objective!"));
	}

	[Fact]
	public void Simulation_speed_scales_the_base_speed() {
		// The range starts at 3 s divided by 4, the last speed.
		Ask("update_sim_spd 2!");
		Assert.Equal("Updated speed to 4", Ask("update_sim_spd 4!"));
		Stopwatch clock = Stopwatch.StartNew();
		Ask("move_straight 2!");
		Ask("rotate_left!");
		// 3 s at the base speed, 0.375 s if the speeds compounded.
		Assert.InRange(clock.Elapsed.TotalSeconds, 0.75, 2);
	}

	[Fact]
	public void Next_client_finds_the_robot_at_its_start() {
		Ask("move_straight 1!");
		Ask("rotate_right!");
		Thread.Sleep(100);
		client.Close();
		client = Connect();
		Assert.Equal("False", Ask("has_obstacle!"));
		Assert.StartsWith("robot (0.0, 0.3, 0.0) heading 0 |", Program.Screen());
	}

	[Fact]
	public void Collision_with_the_wall_stalls_the_move() {
		Send("move_straight 3!");
		// Boxes overlap once the robot's z passes 2.5 - 0.35 = 2.15, short of 3.
		Assert.False(Replies_within(4));
		Assert.EndsWith("collided on", Program.Screen());
	}

	[Fact]
	public void Keys_enable_only_their_camera() {
		// Camera 1 starts enabled, so ending on '1' makes every key change which camera is on.
		foreach(char key in "231"){
			Key(key);
			Assert.Contains("| camera " + key + " |", Program.Screen());
		}
	}

	[Fact]
	public void Coords_info_button_hides_and_shows() {
		// Coords info starts shown, so the first press hides it.
		Key('c');
		Assert.Contains("| coords off |", Program.Screen());
		Key('c');
		Assert.Contains("| coords on |", Program.Screen());
	}

	[Fact]
	public void Command_split_over_two_sends_is_joined() {
		Send("rotate_");
		// The pause makes the halves reach the server separately.
		Thread.Sleep(100);
		Assert.Equal("rotated left", Ask("left!"));
	}

	[Fact]
	public void Empty_command_or_bad_argument_gets_no_reply_and_the_next_is_served() {
		foreach(string mistake in new[] { "!", "move_straight x!", "update_sim_spd!" }){
			Send(mistake);
			Assert.False(Replies_within(0.5), mistake);
			// After each dropped mistake, a valid query is still answered.
			Assert.Equal("False", Ask("has_obstacle!"));
		}
	}

	[Fact]
	public void Restart_after_hitting_the_box_serves_a_new_client() {
		Ask("move_straight 1!");
		Ask("rotate_right!");
		Send("move_straight 2!");
		// Facing +x from (0, 1), the robot touches the box at x 2 once its x passes 1.5.
		Assert.False(Replies_within(3));
		Assert.EndsWith("collided on", Program.Screen());
		Key('r');
		// The old client's connection is closed.
		Assert.True(Replies_within(1));
		// A receive of 0 bytes means the server closed the connection.
		Assert.Equal(0, client.Client.Receive(new byte[1]));
		Assert.Equal("robot (0.0, 0.3, 0.0) heading 0 | camera 1 | coords on | collided off", Program.Screen());
		client.Close();
		client = Connect();
		Assert.Equal("moved", Ask("move_straight 1!"));
	}
}
