// The start: does the engine's part for the scene "Maze". It builds the scene as its file would hold it,
// runs the player loop and prints the screen line each time it changes (no renderer is rebuilt).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	// Keys typed: r, 1, 2, 3, and c for the coords-info button.
	public static ConcurrentQueue<char> typed = new ConcurrentQueue<char>();
	public static int frame;
	private static Server server;

	static void Main() {
		new Thread(() => { for(int key; (key = Console.Read()) >= 0;){ typed.Enqueue((char)key); } }) { IsBackground = true }.Start();
		Run();
	}

	// The player loop: Start on every script, then frames until the program ends.
	public static void Run() {
		Load();
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for(string shown = ""; ; Thread.Sleep(10)){
			Time.deltaTime = (float)clock.Elapsed.TotalSeconds - Time.time;
			Time.time += Time.deltaTime;
			Input.keys_up.Clear();
			while(typed.TryDequeue(out char key)){
				if(key == 'c'){
					server.ToggleCoordsInfo();
				}
				else {
					Input.keys_up.Add((KeyCode)key);
				}
			}
			Send("Update");
			Physics.Simulate();
			if(SceneManager.requested == "Maze"){
				SceneManager.requested = null;
				Send("OnDestroy");
				Load();
			}
			frame++;
			if(Screen() != shown){
				Console.WriteLine(shown = Screen());
			}
		}
	}

	// Like the engine, an exception in a script is logged and the frame goes on.
	private static void Send(string method) {
		foreach(GameObject thing in GameObject.scene.ToArray()){
			try {
				thing.SendMessage(method);
			}
			catch(Exception e){
				Debug.Log(e.InnerException);
			}
		}
	}

	// The scene "Maze": 3x3 floor tiles, the objective at (1, 1), a wall, a box and the robot facing +z.
	private static void Load() {
		GameObject.scene.Clear();
		for(int x = 0; x < 3; x++){
			for(int z = 0; z < 3; z++){
				Place("Floor", x, -0.5f, z, 1, 1, 1).AddComponent<MeshRenderer>().sharedMaterial = new Material { name = x == 1 && z == 1 ? "objetivo" : "chao" };
			}
		}
		Place("Wall", 1, 0.5f, 2.5f, 3, 1, 0.2f);
		Place("Box", 2, 0.25f, 1, 0.5f, 0.5f, 0.5f);
		GameObject robot = Place("Robot", 0, 0.25f, 0, 0.5f, 0.5f, 0.5f);
		RobotBehavior behavior = robot.AddComponent<RobotBehavior>();
		behavior.ang_speed = 90;
		behavior.collided_text = new GameObject("Collided").AddComponent<Text>();
		behavior.collided_text.enabled = false;
		server = robot.AddComponent<Server>();
		server.robot = behavior;
		server.coords_infos = new GameObject("Coords info");
		server.cameras = new Camera[3];
		for(int i = 0; i < 3; i++){
			server.cameras[i] = new GameObject("Camera " + (i + 1)).AddComponent<Camera>();
			server.cameras[i].enabled = i == 0;
		}
		Send("Start");
	}

	private static GameObject Place(string name, float x, float y, float z, float width, float height, float depth) {
		GameObject thing = new GameObject(name);
		thing.transform.position = new Vector3(x, y, z);
		thing.AddComponent<BoxCollider>().size = new Vector3(width, height, depth);
		return thing;
	}

	public static string Screen() {
		Transform robot = server.robot.transform;
		Vector3 at = robot.position, ahead = robot.forward;
		return string.Format(CultureInfo.InvariantCulture, "robot ({0:F1}, {1:F1}, {2:F1}) heading {3} | camera {4} | coords {5} | collided {6}",
			at.x, at.y, at.z, (Math.Round(Math.Atan2(ahead.x, ahead.z) * 180 / Math.PI) + 360) % 360, Array.FindIndex(server.cameras, camera => camera.enabled) + 1,
			server.coords_infos.activeSelf ? "on" : "off", server.robot.collided_text.enabled ? "on" : "off");
	}
}
