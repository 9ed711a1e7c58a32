/*
 * Holds one block's transform, mesh renderer and material references together.
 */
using UnityEngine;


public class Block {
	public Transform transform;
	public MeshRenderer renderer;
	public Material mat;
}
