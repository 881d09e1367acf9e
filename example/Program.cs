// The example plays the host's part: it builds a small scene from the project's components as a
// Unity scene would, then runs frames, printing what the components computed.
using System;
using Magic.Visual;
using UnityEngine;

static class Program
{
	static void Main()
	{
		Host.Reset();

		// Edit mode: a frieze along its polyline (the default square), tinted by a gradient.
		var frieze = new GameObject("Frieze");
		frieze.AddComponent<FriezeMeshBuilder>();
		frieze.GetComponent<VisualBuilder>().Build();
		frieze.AddComponent<GradientModifier>();
		var mesh = frieze.GetComponent<MeshFilter>().sharedMesh;
		Console.WriteLine($"Frieze: {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles");
		var colors = mesh.colors;
		for (int i = 0; i < colors.Length; i += 4)
			Console.WriteLine($"  vertex {i} at {mesh.vertices[i]}: {colors[i]}");

		// Play mode: a rotating sprite, seen by a camera.
		Host.EnterPlayMode();
		new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
		var rotor = new GameObject("Rotor");
		rotor.SetActive(false);
		rotor.AddComponent<SpriteRenderer>();
		var data = ScriptableObject.CreateInstance<AnimateRotateData>();
		data.z = AnimationCurve.Linear(0, 0, 1, 1);
		data.amplitude = 90;
		data.isRandomizeStart = false;
		var rotate = rotor.AddComponent<AnimateRotate>();
		rotate.trans = rotor.transform;
		rotate.animateRotateData = data;
		rotor.SetActive(true);
		for (int frame = 1; frame <= 5; frame++)
		{
			Host.Frame(0.1f);
			Console.WriteLine($"Frame {frame}: rotor z angle {rotor.transform.localEulerAngles.z:F1}");
		}
	}
}
