/*
 * Slides a transform's local position from a start point to an end point in a loop and turns it
 * toward that direction. StartAnim sets the path and starts the loop in Update; Stop freezes the
 * transform where it is.
 */
using UnityEngine;

public class ArrowAnim : MonoBehaviour
{
    private Vector3 _startPos = Vector3.zero;
    private Vector3 _endPos = Vector3.zero;
    private float _speed = 5f;      //移动速度
    private const int _dragUnitTime = 1;
    private Transform _tran;
    private bool _beginDrag;
    private float _dragTime;
    private float _timer;

    void Awake()
    {
        _tran = this.gameObject.transform;
        _beginDrag = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (_beginDrag == true)
        {
            // The timer grows by _speed each frame, not by elapsed time, and wraps to 0 once it
            // passes the truncated path length. From (0,0,0) to (30,0,0) at speed 5, the fraction
            // steps through 0, 1/6 … 1, so one cycle takes seven frames.
            if (this._timer > this._dragTime)
            {
                this._timer = 0;
            }
            float fraction = this._timer / this._dragTime;
            this._tran.localPosition = this._startPos + fraction * (this._endPos - this._startPos);
            this._timer = this._timer + this._speed;
        }
    }

    public void StartAnim(Vector3 start, Vector3 end, float speed = 5f)
    {
        _startPos = start;
        _endPos = end;

        Rotate(_startPos, _endPos);
        Vector3 dir = _endPos - _startPos;
        _dragTime = (int)dir.magnitude;
        _speed = speed;
        _timer = 0;
        _beginDrag = true;
    }

    public void Stop()
    {
        _beginDrag = false;
    }
    //朝向目标方向
    private void Rotate(Vector3 start, Vector3 end)
    {
        if (_tran != null)
        {
            Quaternion quater = Quaternion.FromToRotation(Vector3.forward, end - start);
            // Only the z Euler angle is kept, so the arrow turns about its local z axis alone.
            _tran.localRotation = Quaternion.AngleAxis(quater.eulerAngles.z, Vector3.forward);
        }
    }
}
