/*
 * Geometry helpers for skill areas on the ground plane. The Draw methods build outline points for
 * a rectangle, circle or sector, and the Is methods test whether a point lies inside a rectangle
 * or sector. All Draw methods fill and return one shared static list, so each call overwrites the
 * previous result and a caller must copy it to keep it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillUtils
{
    private static List<Vector3> _posList = new List<Vector3>();


    public static void DrawPoints(List<Vector3> posList)
    {
        for (int i = 0; i < posList.Count; i++)
        {
            // The last point connects back to the first, closing the outline; each line stays
            // visible for half a second.
            int next = i + 1;
            if (next == posList.Count)
            {
                next = 0;
            }
            UnityEngine.Debug.DrawLine(posList[i], posList[next], Color.red, 0.5f);
        }
    }

    /// <summary>
    /// 获取真实的范围
    /// </summary>
    public static float GetRealRangle(float scale)
    {
        // Subtracts one from the scale; for example, 3 gives 2.
        return scale - 1.0f;
    }

    /// <summary>
    /// 绘制一个长方形的xz四个点
    /// 按照顺序返回点，0为左上角，然后顺时针
    /// </summary>
    public static List<Vector3> DrawRect(Vector3 start, Vector3 dir, float width, float height)
    {
        _posList.Clear();
        dir.Normalize();
        // Rotating the facing 90 degrees about up gives its right-hand side; for example, dir (0,
        // 0, 1) gives (1, 0, 0).
        Vector3 right = Quaternion.AngleAxis(90, Vector3.up) * dir;
        right.Normalize();

        Vector3 TopLeft = start + (right * width * 0.5f);
        Vector3 TopRight = start - (right * width * 0.5f);
        Vector3 BottomLeft = start + (right * width * 0.5f) + (dir * height);
        Vector3 BottomRight = start - (right * width * 0.5f) + (dir * height);

        // Corners go out in loop order. For example, start at the origin, dir +Z, width 2 and
        // height 4 give (1,0,0), (1,0,4), (-1,0,4) and (-1,0,0).
        _posList.Add(TopLeft);
        _posList.Add(BottomLeft);
        _posList.Add(BottomRight);
        _posList.Add(TopRight);

        return _posList;
    }

    /// <summary>
    /// 绘制圆
    /// </summary>
    public static List<Vector3> DrawCircle(Vector3 start, int numSegments, float radius)
    {
        _posList.Clear();
        float step = Mathf.PI * 2 / numSegments;
        float theta = 0f;

        // numSegments + 1 points are made so the last repeats the first angle and closes the ring;
        // 4 segments give points at 0, 90, 180, 270 and 360 degrees.
        for (int i = 0; i < numSegments + 1; i++)
        {
            float x = start.x + radius * Mathf.Cos(theta);
            float z = start.z + radius * Mathf.Sin(theta);
            _posList.Add(new Vector3(x, start.y, z));
            theta += step;
        }
        return _posList;
    }

    /// <summary>
    /// 绘制扇形
    /// </summary>
    public static List<Vector3> DrawSector(Vector3 start, Vector3 dir, float angle, float radius)
    {
        if (angle > 360)
        {
            angle = 360;
        }
        _posList.Clear();
        _posList.Add(start);

        Quaternion qua = new Quaternion();
        // Signed yaw of dir measured from +X, matching how a Y rotation turns (radius, 0, 0). For
        // example, dir +Z gives -90, which rotates (radius, 0, 0) onto +Z.
        float forward = Vector3.Angle(Vector3.right, dir);
        if (Vector3.Cross(Vector3.right, dir).y < 0)
        {
            forward *= -1;
        }
        float leftAngle = forward - (angle * 0.5f);
        float rightAngle = forward + (angle * 0.5f);
        Vector3 forwardDir = new Vector3(radius, 0, 0);

        //按每10度生成一个顶点
        float everyAngle = 10;
        // Arc points step 10 degrees from the left edge. For example, a 60 degree sector around +Z
        // runs from -120 to -60 and gives 7 arc points, with the center at both ends of the list.
        // A span that is not a multiple of 10 stops short of the right edge.
        for (float a = leftAngle; a <= rightAngle; a += everyAngle)
        {
            qua.eulerAngles = new Vector3(0, a, 0);
            Vector3 pos = qua * forwardDir + start;
            _posList.Add(pos);
        }
        _posList.Add(start);
        return _posList;
    }

    /// <summary>
    /// 矩形检测
    /// </summary>
    public static bool IsInRect(Vector3 startPos, Vector3 startDir, Vector3 targetPos, float width, float height)
    {
        startDir.y = 0;
        startDir.Normalize();
        Vector3 right = Quaternion.AngleAxis(90, Vector3.up) * startDir;
        right.Normalize();
        // The offset to the target on the ground plane is split into a forward part along the
        // facing and a sideways part along its right.
        Vector3 zeroPos = new Vector3(targetPos.x - startPos.x, 0, targetPos.z - startPos.z);

        float fs_dir = Vector3.Dot(zeroPos, startDir);
        // Targets behind the start are outside. Otherwise the forward part must be at most height
        // and the sideways part at most half the width. For example, facing +Z with width 2 and
        // height 4, an offset of (0.5, 0, 3) is inside and (1.5, 0, 3) is not.
        if (fs_dir < 0)
        {
            return false;
        }
        right.Normalize();
        float fs_right = Vector3.Dot(zeroPos, right);
        if (fs_dir < 0)
        {
            fs_dir *= -1;
        }
        if (fs_right < 0)
        {
            fs_right *= -1;
        }
        if (fs_dir > height || fs_right > width * 0.5f)
        {
            return false;
        }
        return true;
    }

    public static bool IsInSector(Vector2 startPos, Vector2 startDir, Vector3 targetPos, float RangeAngle, float rIn, float rOut)
    {
        Vector2 v2TargetPos = new Vector2(targetPos.x, targetPos.z);
        // Squared radii and distance avoid a square root. A non-negative rIn makes the inner disk
        // count as inside whatever the angle. A negative rIn instead cuts a hole of radius -rIn,
        // so rIn -1 with a target 0.5 away returns false.
        float minDist = rIn * rIn;
        float maxDist = rOut * rOut;
        float distsq = Vector2.SqrMagnitude(startPos - v2TargetPos);

        if ((rIn >= 0) && (distsq <= minDist))
        {
            return true;
        }
        if (distsq > maxDist || ((rIn < 0) && (distsq < minDist)))
        {
            return false;
        }

        // A range of 360 degrees or more skips the angle test.
        if (RangeAngle >= 360)
        {
            return true;
        }

        Vector2 dir = v2TargetPos - startPos;
        // startPos and startDir are already x,z pairs, while the target's x and z come from its
        // Vector3. Vector2.Angle is unsigned (0 to 180), so a target is inside when within half
        // the range on either side; RangeAngle 90 accepts up to 45 degrees off startDir.
        float angle = Vector2.Angle(dir, startDir);
        if (angle < 0)
        {
            angle *= -1;
        }

        if (angle > RangeAngle * 0.5f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 计算2点之间的距离
    /// </summary>
    public static float Dist(Vector3 start, Vector3 end)
    {
        // Heights are zeroed so only the ground distance counts; for example, (0,5,0) to (3,0,4)
        // gives 5.
        start.y = 0;
        end.y = 0;
        return Vector3.Distance(start, end);
    }

    public static float Dist(float x1, float z1, float x2, float z2)
    {
        Vector2 s = new Vector2(x1, z1);
        Vector2 e = new Vector2(x2, z2);
        return Vector2.Distance(s, e);
    }
}
