/*
 * Moves a MoveUnitProxy along a list of points at moveSpeed and turns it toward targetDirection at
 * turnSpeed degrees a second (at once when turnSpeed is 0 or less). Paths come from the scene's
 * XPathfinder, or straight to the goal when no grid is loaded. While isObstacle is set the unit
 * blocks the tiles under it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveControl
{
    public MoveUnitProxy controller;
    public bool isObstacle;
    public float moveSpeed;
    public float turnSpeed;
    public bool autoDirectionByPath;
    public bool hasSmoothTargetDirection;
    /// <summary>
    /// Starts true, so Update only turns the unit until RunPath gets a non-empty path.
    /// </summary>
    public bool isMovePathEnd = true;
    public float obstacleRadius = 0.5f;

    private Vector3 mTargetDirection;
    private readonly List<Vector3> mPath = new List<Vector3>();
    private int mPathIndex;
    private bool mBroadCastPath;
    /// <summary>
    /// These are the tiles this unit has marked as blocked; the same list is handed back to
    /// XPathUtil so the marks can be cleared.
    /// </summary>
    private readonly List<XNode> mObstacleNodes = new List<XNode>();

    public Vector3 targetDirection
    {
        get { return mTargetDirection; }
        // Assigning a direction starts a smooth turn, which Update carries out and ends once the
        // angle is reached.
        set
        {
            mTargetDirection = value;
            hasSmoothTargetDirection = true;
        }
    }

    public void ForceUpdateDir()
    {
        // Drops a pending turn, so the unit keeps whatever angle it has now.
        hasSmoothTargetDirection = false;
    }

    /// <summary>
    /// Walks up to dist along a direction, stopping before the first blocked point of the grid.
    /// </summary>
    public void SearchPath(Vector3 dir, float dist)
    {
        Vector3 start = controller.position;
        // Flattening before Normalize keeps the walk horizontal; a straight up or down direction
        // becomes zero and the unit ends its move at its start point.
        dir.y = 0;
        dir.Normalize();
        Vector3 end = XPathfinder.Instance != null
            ? XPathUtil.GetHitGroundPoint(XPathUtil.GetMaxLineWalkable(dir, start, dist))
            : start + dir * dist;
        RunPath(new Vector3[] { end }, false);
    }

    public void SearchPath(Vector3 start, Vector3 target, int cutPathNodeCount)
    {
        if (XPathfinder.Instance == null)
        {
            RunPath(new Vector3[] { target }, false);
            return;
        }
        // The path is taken up in the callback given to PathFind, and cutPathNodeCount is passed
        // through unchanged.
        XPathfinder.Instance.PathFind(start, target, path => RunPath(path.ToArray(), false), cutPathNodeCount);
    }

    public void RunPath(Vector3[] path, bool isBroadCastPath)
    {
        mPath.Clear();
        mPath.AddRange(path);
        mPathIndex = 0;
        mBroadCastPath = isBroadCastPath;
        // An empty path only marks the move as ended; neither OnMoveStart nor OnMoveEnd is called.
        if (mPath.Count == 0)
        {
            isMovePathEnd = true;
            return;
        }
        isMovePathEnd = false;
        controller.OnMoveStart();
        OnNodeStart();
    }

    private void OnNodeStart()
    {
        Vector3 dir = mPath[mPathIndex] - controller.position;
        dir.y = 0;
        // When the unit already stands on the node, the zero-length step keeps the old facing
        // instead of turning toward no direction.
        if (autoDirectionByPath && dir.sqrMagnitude > 0)
        {
            targetDirection = dir.normalized;
        }
        if (mBroadCastPath)
        {
            controller.OnMovePathNode(mPath[mPathIndex]);
        }
    }

    public void StopPath()
    {
        mPath.Clear();
        isMovePathEnd = true;
    }

    public void Update(float dt)
    {
        if (hasSmoothTargetDirection)
        {
            float goal = GameUtility.GetAngle(Vector3.forward, mTargetDirection);
            float now = GameUtility.GetAngle(Vector3.forward, controller.GetBaseForward());
            // DeltaAngle takes the short way round: for now 350 and goal 10 it gives +20, so with
            // turnSpeed 90 and dt 0.1 (step 9) the angle becomes 359 this frame.
            float delta = Mathf.DeltaAngle(now, goal);
            float step = turnSpeed * dt;
            bool reached = turnSpeed <= 0 || Mathf.Abs(delta) <= step;
            controller.angle = reached ? goal : now + Mathf.Sign(delta) * step;
            hasSmoothTargetDirection = !reached;
        }
        if (isMovePathEnd)
        {
            return;
        }
        // This is the distance for this frame, spent across nodes so a fast unit can pass several
        // in one frame: speed 10 and dt 0.1 give 1, so a node 0.4 away is reached and the unit
        // moves the remaining 0.6 toward the next.
        float left = moveSpeed * dt;
        Vector3 pos = controller.position;
        while (left > 0 && mPathIndex < mPath.Count)
        {
            float dist = Vector3.Distance(pos, mPath[mPathIndex]);
            if (dist > left)
            {
                pos = Vector3.MoveTowards(pos, mPath[mPathIndex], left);
                break;
            }
            left -= dist;
            pos = mPath[mPathIndex];
            if (++mPathIndex < mPath.Count)
            {
                // The position is written before OnNodeStart so the direction to the next node is
                // measured from the node just reached.
                controller.position = pos;
                OnNodeStart();
            }
        }
        controller.position = pos;
        if (mPathIndex >= mPath.Count)
        {
            // StopPath runs first so isMovePathEnd is already true when OnMoveEnd runs.
            StopPath();
            controller.OnMoveEnd();
        }
    }

    public void OnPositionChange()
    {
        if (isObstacle)
        {
            XPathUtil.SetDynmicObstacle(controller.position, obstacleRadius, mObstacleNodes);
        }
    }

    public void EnableObstacle(bool enable)
    {
        isObstacle = enable;
        if (enable)
        {
            OnPositionChange();
        }
        else
        {
            // Turning the obstacle off clears the tiles it marked; turning it on marks the tiles
            // at the current position at once.
            XPathUtil.ClearObstacleNodes(mObstacleNodes);
        }
    }
}
