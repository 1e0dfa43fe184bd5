// Stand-in for the iTween tweening library: the static MoveTo / RotateTo / ScaleTo / StopByName calls and the
// iTween.Hash argument tables that the game's scripts use. Written from the game's calls only.
// Each tween is an iTween component added to the tweened GameObject. It advances in Update by Time.deltaTime,
// waits "delay" seconds, runs over "time" seconds (default 1; 0 = done at the next frame) eased by "easetype"
// (linear when missing), then removes itself and calls "oncomplete" by name (SendMessage) on "oncompletetarget"
// or else on the tweened object, passing "oncompleteparams".
// Hash keys are read case-insensitively ("IsLocal" = "islocal"). Several tweens can run on one object at once;
// a new tween of the same kind (move, rotate or scale) on an object stops the older one of that kind without
// calling its oncomplete, so the latest order wins.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Ease curves used by the game. Unknown names fall back to linear.
    /// </summary>
    public enum EaseType
    {
        linear,
        easeInSine,
        easeOutSine,
        easeInOutSine
    }

    private enum Kind
    {
        Move,
        Rotate,
        Scale
    }

    // Every tween that has not finished or been stopped, for StopByName and the same-kind check.
    private static readonly List<iTween> _running = new List<iTween>();

    private Kind _kind;
    private string _tweenName;
    private float _delay;
    private float _time = 1f;
    private EaseType _easeType = EaseType.linear;
    private bool _isLocal;
    private string _onComplete;
    private GameObject _onCompleteTarget;
    private object _onCompleteParams;

    // Target values given in the hash; a missing axis keeps the value the object has when the tween begins.
    private float?[] _targetAxes = new float?[3];
    private Vector3[] _pathArgument;

    private bool _begun;
    private bool _done;
    private float _clock;
    private Vector3 _from;
    private Vector3 _to;
    private Vector3[] _path;

    /// <summary>
    /// Builds an argument table from alternating keys and values.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>
    /// Moves to "position" or "x"/"y"/"z", or along "path" (Vector3[], points in order), in world space
    /// unless "islocal" is true.
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Move);
    }

    /// <summary>
    /// Rotates to the world Euler angles (degrees) in "rotation" or "x"/"y"/"z", each axis the shorter way round.
    /// </summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Rotate);
    }

    /// <summary>
    /// Scales the local scale to "scale" or "x"/"y"/"z".
    /// </summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Launch(target, Hash("scale", scale, "time", time), Kind.Scale);
    }

    /// <summary>
    /// Stops, without oncomplete, every running tween whose "name" is the given one.
    /// </summary>
    public static void StopByName(string name)
    {
        foreach (iTween tween in _running.ToArray())
        {
            if (tween._tweenName == name)
            {
                tween.Stop();
            }
        }
    }

    private static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        if (target == null)
        {
            return;
        }

        var lowered = new Hashtable();
        foreach (DictionaryEntry entry in args)
        {
            lowered[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        }

        _running.RemoveAll(t => t == null || t._done);
        foreach (iTween older in _running.ToArray())
        {
            if (older._kind == kind && older.gameObject == target)
            {
                older.Stop();
            }
        }

        iTween tween = target.AddComponent<iTween>();
        tween.Setup(kind, lowered);
        _running.Add(tween);
    }

    private void Setup(Kind kind, Hashtable args)
    {
        _kind = kind;
        _tweenName = args["name"] as string;
        _delay = ReadFloat(args, "delay", 0f);
        _time = ReadFloat(args, "time", 1f);
        _easeType = ReadEaseType(args["easetype"]);
        _isLocal = args["islocal"] != null && Convert.ToBoolean(args["islocal"]);
        _onComplete = args["oncomplete"] as string;
        _onCompleteTarget = args["oncompletetarget"] as GameObject;
        _onCompleteParams = args["oncompleteparams"];

        string vectorKey = kind == Kind.Move ? "position" : (kind == Kind.Rotate ? "rotation" : "scale");
        object vector = args[vectorKey];
        if (vector is Vector3)
        {
            Vector3 v = (Vector3)vector;
            _targetAxes[0] = v.x;
            _targetAxes[1] = v.y;
            _targetAxes[2] = v.z;
        }
        string[] axisKeys = { "x", "y", "z" };
        for (int i = 0; i < 3; i++)
        {
            if (args[axisKeys[i]] != null)
            {
                _targetAxes[i] = Convert.ToSingle(args[axisKeys[i]]);
            }
        }

        if (kind == Kind.Move)
        {
            _pathArgument = args["path"] as Vector3[];
        }
    }

    private void Update()
    {
        if (_done)
        {
            return;
        }

        _clock += Time.deltaTime;
        if (_clock < _delay)
        {
            return;
        }

        if (!_begun)
        {
            Begin();
        }

        float t = _time <= 0f ? 1f : Math.Min(1f, (_clock - _delay) / _time);
        Apply(t >= 1f ? 1f : Ease(_easeType, t));

        if (t >= 1f)
        {
            Complete();
        }
    }

    private void OnDestroy()
    {
        _running.Remove(this);
    }

    // Reads the starting values when the tween actually begins (after its delay).
    private void Begin()
    {
        _begun = true;
        _from = Current();
        _to = new Vector3(
            _targetAxes[0] ?? _from.x,
            _targetAxes[1] ?? _from.y,
            _targetAxes[2] ?? _from.z);

        if (_kind == Kind.Rotate)
        {
            // Each axis turns the shorter way round; _to holds the end angles reached through that turn.
            _to = new Vector3(
                _from.x + ShortestTurn(_from.x, _to.x),
                _from.y + ShortestTurn(_from.y, _to.y),
                _from.z + ShortestTurn(_from.z, _to.z));
        }

        if (_kind == Kind.Move && _pathArgument != null && _pathArgument.Length > 0)
        {
            // The path starts where the object is: if that is not the first point, it is put in front.
            var points = new List<Vector3>(_pathArgument);
            if (Distance(_from, points[0]) > 0.0001f)
            {
                points.Insert(0, _from);
            }
            _path = points.ToArray();
        }
    }

    private Vector3 Current()
    {
        switch (_kind)
        {
            case Kind.Move:
                return _isLocal ? transform.localPosition : transform.position;
            case Kind.Rotate:
                return transform.eulerAngles;
            default:
                return transform.localScale;
        }
    }

    private void Apply(float eased)
    {
        Vector3 value;
        if (eased >= 1f)
        {
            value = _path != null ? _path[_path.Length - 1] : _to;
        }
        else if (_path != null)
        {
            value = _path.Length == 1 ? _path[0] : PathPoint(_path, eased);
        }
        else
        {
            value = new Vector3(
                _from.x + (_to.x - _from.x) * eased,
                _from.y + (_to.y - _from.y) * eased,
                _from.z + (_to.z - _from.z) * eased);
        }

        switch (_kind)
        {
            case Kind.Move:
                if (_isLocal)
                {
                    transform.localPosition = value;
                }
                else
                {
                    transform.position = value;
                }
                break;
            case Kind.Rotate:
                transform.eulerAngles = value;
                break;
            default:
                transform.localScale = value;
                break;
        }
    }

    private void Complete()
    {
        GameObject receiver = _onCompleteTarget != null ? _onCompleteTarget : gameObject;
        _done = true;
        _running.Remove(this);
        Destroy(this);

        if (!string.IsNullOrEmpty(_onComplete))
        {
            receiver.SendMessage(_onComplete, _onCompleteParams, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void Stop()
    {
        _done = true;
        _running.Remove(this);
        Destroy(this);
    }

    private static float ReadFloat(Hashtable args, string key, float fallback)
    {
        return args[key] != null ? Convert.ToSingle(args[key]) : fallback;
    }

    private static EaseType ReadEaseType(object value)
    {
        if (value is EaseType)
        {
            return (EaseType)value;
        }
        EaseType parsed;
        if (value is string && Enum.TryParse((string)value, true, out parsed))
        {
            return parsed;
        }
        return EaseType.linear;
    }

    private static float Ease(EaseType easeType, float t)
    {
        switch (easeType)
        {
            case EaseType.easeInSine:
                return 1f - (float)Math.Cos(t * Math.PI / 2.0);
            case EaseType.easeOutSine:
                return (float)Math.Sin(t * Math.PI / 2.0);
            case EaseType.easeInOutSine:
                return (float)(0.5 - 0.5 * Math.Cos(t * Math.PI));
            default:
                return t;
        }
    }

    // Signed turn in degrees from one angle to another, in [-180, 180].
    private static float ShortestTurn(float from, float to)
    {
        float turn = (to - from) % 360f;
        if (turn > 180f)
        {
            turn -= 360f;
        }
        else if (turn < -180f)
        {
            turn += 360f;
        }
        return turn;
    }

    private static float Distance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        float dz = a.z - b.z;
        return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    // A smooth curve (Catmull-Rom) through the points in order; t = 0 is the first point, t = 1 the last.
    // Each stretch between two points takes an equal share of t; the two ends continue straight.
    private static Vector3 PathPoint(Vector3[] points, float t)
    {
        int segments = points.Length - 1;
        float u = Math.Max(0f, Math.Min(1f, t)) * segments;
        int i = Math.Min((int)Math.Floor(u), segments - 1);
        float s = u - i;

        Vector3 p1 = points[i];
        Vector3 p2 = points[i + 1];
        Vector3 p0 = i > 0 ? points[i - 1] : new Vector3(2f * p1.x - p2.x, 2f * p1.y - p2.y, 2f * p1.z - p2.z);
        Vector3 p3 = i + 2 < points.Length ? points[i + 2] : new Vector3(2f * p2.x - p1.x, 2f * p2.y - p1.y, 2f * p2.z - p1.z);

        return new Vector3(
            CatmullRom(p0.x, p1.x, p2.x, p3.x, s),
            CatmullRom(p0.y, p1.y, p2.y, p3.y, s),
            CatmullRom(p0.z, p1.z, p2.z, p3.z, s));
    }

    private static float CatmullRom(float p0, float p1, float p2, float p3, float s)
    {
        return 0.5f * (2f * p1
            + (p2 - p0) * s
            + (2f * p0 - 5f * p1 + 4f * p2 - p3) * s * s
            + (3f * p1 - p0 - 3f * p2 + p3) * s * s * s);
    }
}
