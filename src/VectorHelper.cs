/*
 * Static 2D direction helpers and a three-point path generator.
 */
using UnityEngine;

public class VectorHelper {
	public VectorHelper () {
	}
	// 좌표계 90도 회전
	public static Vector2 GetLeft(Vector2 v) {
		return new Vector2(-v.y, v.x);
	}
	// 좌표계 270도 회전
	public static Vector2 GetRight(Vector2 v) {
		return new Vector2(v.y, -v.x);
	}
	// 좌표계 180도 회전
	public static Vector2 GetBack(Vector2 v) {
		return new Vector2(-v.x, -v.y);
	}
	
	/// <summary>
	/// The middle point gets random x and y between the endpoints; its z stays 0.
	/// </summary>
	public static Vector3[] GetRandomPath(Vector3 src, Vector3 dest) {
		Vector3[] path = new Vector3[3];
		path[0] = src;
		path[2] = dest;
		
		path[1].x = Random.Range(src.x, dest.x);
		path[1].y = Random.Range(src.y, dest.y);
		
		return path;
	}

}
