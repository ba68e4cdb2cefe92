// Stand-in for the game engine's physics: box colliders, taken as boxes along the world axes around their
// object's position, a ray cast against them and a step that reports new contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {}

	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1, 1, 1);
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public class Collision {
		public Transform transform;
	}

	public static class Physics {
		private static HashSet<Tuple<BoxCollider, BoxCollider>> touching = new HashSet<Tuple<BoxCollider, BoxCollider>>();

		private static List<BoxCollider> Boxes() {
			return GameObject.scene.Select(o => o.GetComponent<BoxCollider>()).Where(box => box != null).ToList();
		}

		// The nearest box within maxDistance on a layer in layerMask; a box that holds the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit();
			foreach(BoxCollider box in Boxes()){
				Vector3 low = box.transform.position - box.size * 0.5f, high = box.transform.position + box.size * 0.5f;
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				Slab(origin.x, direction.x, low.x, high.x, ref enter, ref exit);
				Slab(origin.y, direction.y, low.y, high.y, ref enter, ref exit);
				Slab(origin.z, direction.z, low.z, high.z, ref enter, ref exit);
				if((layerMask & 1 << box.gameObject.layer) != 0 && enter >= 0 && enter <= exit && enter <= maxDistance){
					maxDistance = enter;
					hitInfo.collider = box;
				}
			}
			return hitInfo.collider != null;
		}

		// Narrows the ray's span [enter, exit] to where it lies between low and high on one axis.
		private static void Slab(float origin, float direction, float low, float high, ref float enter, ref float exit) {
			float a = (low - origin) / direction, b = (high - origin) / direction;
			enter = Math.Max(enter, Math.Min(a, b));
			exit = Math.Min(exit, Math.Max(a, b));
		}

		// Sends OnCollisionEnter to both objects of each pair of boxes that has just begun to overlap.
		public static void Simulate() {
			List<BoxCollider> boxes = Boxes();
			HashSet<Tuple<BoxCollider, BoxCollider>> now = new HashSet<Tuple<BoxCollider, BoxCollider>>();
			for(int i = 0; i < boxes.Count; i++){
				for(int j = i + 1; j < boxes.Count; j++){
					BoxCollider a = boxes[i], b = boxes[j];
					Vector3 d = a.transform.position - b.transform.position, reach = (a.size + b.size) * 0.5f;
					if(Math.Abs(d.x) < reach.x && Math.Abs(d.y) < reach.y && Math.Abs(d.z) < reach.z && now.Add(Tuple.Create(a, b)) && !touching.Contains(Tuple.Create(a, b))){
						a.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = b.transform });
						b.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = a.transform });
					}
				}
			}
			touching = now;
		}
	}
}
