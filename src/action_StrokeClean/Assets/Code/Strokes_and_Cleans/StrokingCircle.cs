/*
 * A serializable screen-space circle, given by position and radius, out of which stroking
 * components build their shapes.
 */
using UnityEngine;

[System.Serializable]
public class Circle
{
	public Circle()
	{
	}
	
	public Circle
	(
		Circle _other
	)
	{
		position = _other.position;
		radius = _other.radius;
	}
	
	public Circle
	(
		Vector2 _position,
		float _radius
	)
	{
		position = _position;
		radius = _radius;
	}
	
	public Vector2 position;
	public float radius;
}
