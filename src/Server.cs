/*
 * Runs a TCP command server on a background thread that drives a RobotBehavior, while the main
 * thread handles camera and scene keys. Each request is ASCII text ended by '!', holding a command
 * word and an optional argument separated by a space. For each command, the worker thread queues
 * the action on the robot and spins on Is_busy until the robot's Update finishes it. It then sends
 * back a short text reply. After a client disconnects, the server accepts a new client and resets
 * the robot before reading again.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Server : MonoBehaviour {

	public RobotBehavior robot;
	private IPEndPoint localEndPoint;
	private bool read_cmds;
	private bool set_aviso;
	private bool info_enabled;
	public Camera[] cameras;
	public GameObject coords_infos;
	private Thread t;
	private Socket listener;
	private Socket client;

	// Start is called before the first frame update
	void Start() {

		// Listens only on the loopback address, port 1234.
		localEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 1234);
		read_cmds = true;
		
		t = new Thread(new ThreadStart(StartServer));
		t.Start();

		info_enabled = true;
		coords_infos.SetActive(info_enabled);
	}

	void OnDestroy() {
		// Clearing read_cmds ends the receive and command loops, then the thread and sockets are
		// shut down.
		read_cmds = false;
		t.Abort();
		listener.Close();
		client?.Close();
	}
	
	public void RestartScene(){
		// load it
		SceneManager.LoadScene("Maze");
	}

	public void SetCamera1(){
		cameras[0].enabled = true;
		cameras[1].enabled = false;
		cameras[2].enabled = false;
	}

	public void SetCamera2(){
		cameras[0].enabled = false;
		cameras[1].enabled = true;
		cameras[2].enabled = false;
	}

	public void SetCamera3(){
		cameras[0].enabled = false;
		cameras[1].enabled = false;
		cameras[2].enabled = true;
	}

	public void ToggleCoordsInfo(){
		info_enabled = !info_enabled;
		coords_infos.SetActive(info_enabled);
	}

	void Update() {
		if(Input.GetKeyUp(KeyCode.R)){
			RestartScene();
			return;
		}
		if(Input.GetKeyUp(KeyCode.Alpha1)){
			SetCamera1();
			return;
		}
		if(Input.GetKeyUp(KeyCode.Alpha2)){
			SetCamera2();
			return;
		}
		if(Input.GetKeyUp(KeyCode.Alpha3)){
			SetCamera3();
			return;
		}
	}

	public void StartServer() {

		string cmd = "";
		string arg = "";
		string response = "";
		byte[] bytes = new byte[1024];


		listener = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		listener.Bind(localEndPoint);
		// Accept blocks the worker thread until the first client connects.
		listener.Listen(1000);
		client = listener.Accept();
		Debug.Log("Client Connected!");


		while(read_cmds){
			
			//Esperar por conexao
			if (client.Poll(1000, SelectMode.SelectRead) && (client.Available == 0)){
				// A readable socket with no bytes available means the peer closed the connection.
				Debug.Log("Client disconnected, waiting for new one...");
				client = listener.Accept();

				robot.Reset_state();
				// The robot is back at its start pose before the new client's first command is
				// read.
				while(robot.Is_busy()){}
			}

			//Ler comando
			cmd = "";
			response = "";
			// Data is accumulated until a '!' appears; a zero-byte receive means the connection
			// closed, and the loop stops.
			while(cmd.IndexOf("!") <= -1 && read_cmds){
				int numByte = client.Receive(bytes);
				if(numByte == 0){
					break;
				}
				cmd += Encoding.ASCII.GetString(bytes, 0, numByte);
			}

			//Processar comando
			if(cmd != ""){ 
				Debug.Log(cmd);
				// Anything after the first '!' is dropped; for example "move_straight 3!" gives
				// cmd "move_straight" and arg "3".
				cmd = cmd.Split('!')[0];

				string[] cmds = cmd.Split(' ');

				if(cmds.Length > 1){
					cmd = cmds[0];
					arg = cmds[1];
				}
				else {
					cmd = cmds[0];
					arg = "";
				}
			}
			
			//Mata thread
			if(!read_cmds){
					// Stops the loop once shutdown has been requested while waiting for data.
					break;
			}

			//Executa
			// The argument must be an integer; a command with a missing or non-numeric one
			// matches nothing and gets no reply.
			if(cmd == "move_straight" && Int32.TryParse(arg, out int ammount)){
				robot.Move_straight(ammount);
				// The worker thread waits here until the main thread's Update finishes the move,
				// so the reply is sent only afterwards.
				while(robot.Is_busy()){}
				response = "moved";
			}
			else if(cmd == "rotate_left"){
				robot.Rotate_left();
				while(robot.Is_busy()){}
				response = "rotated left";
			}
			else if(cmd == "rotate_right"){
				robot.Rotate_right();
				while(robot.Is_busy()){}
				response = "rotated right";
			}
			else if(cmd == "has_obstacle"){
				robot.Has_obstacle();
				while(robot.Is_busy()){}
				// The reply is bool.ToString, so it reads "True" or "False".
				response = robot.Has_obstacle_ahead().ToString();
			}
			else if(cmd == "check_objective"){
				robot.Check_objective();
				while(robot.Is_busy()){}
				response = robot.Check_objective_bellow().ToString();
			}
			else if(cmd == "update_sim_spd" && Int32.TryParse(arg, out int spd)){
				// Takes effect immediately with no wait, because only the speed fields change.
				robot.Update_sim_spd(spd);
				response = "Updated speed to " + arg;
			}
			//Envia resposta
			if(cmd != ""){
				// A reply is skipped when the same disconnect test shows the client has gone.
				if (!client.Poll(1000, SelectMode.SelectRead) || (client.Available != 0)){
					Debug.Log("cmd: '" + cmd + "'");
					byte[] message = Encoding.ASCII.GetBytes(response);
					client.Send(message);
				}
			}
		}
		// Reached only after read_cmds is cleared.
		client.Shutdown(SocketShutdown.Both);
		client.Close();
		
	}
}
