// Stand-in for the A* Pathfinding Project's Seeker: the stand-in world has no graph to scan,
// so a path is the straight line from start to end, handed to the callback.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding;

public delegate void OnPathDelegate(Path p);

public class Path
{
    public bool error;
    public List<Vector3> vectorPath = new();
}

public class Seeker : MonoBehaviour
{
    public bool IsDone() => true;

    public void StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) =>
        callback(new Path { vectorPath = { start, end } });
}
