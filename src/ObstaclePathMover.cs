/*
 * Moves every child on a shared, repeating path around this object each physics step, with the
 * children spread evenly in phase and the path shape chosen by pathType. updatePath runs from
 * FixedUpdate, or from performManualUpdate when manualUpdates is set. It advances the inherited
 * local time, updates the path scale in updateRadius, can hold positions for stop-motion frames,
 * and then calls one path routine. Each routine turns curLocalTime and activeScale into a local
 * position per child and passes it to moveChild, which moves the child through its Rigidbody2D
 * when it has one and through its Transform otherwise. Some routines also rotate or fade children.
 * init must run before any update, because it fills the per-child component arrays.
 */
using Tether;
using UnityEngine;

public class ObstaclePathMover : ObstacleAnimBase {
    [Tooltip("Set this to move the standing wave in Sine Line mode")]
    public float moveOffsetSpeed = 0f;

    /// <summary>
    /// These arrays run in parallel and are filled by init: index i in each refers to the same
    /// child, and an entry is null where that child lacks the component.
    /// </summary>
    private Rigidbody2D[] childRBs;
    private Transform[] children;
    private SpriteRenderer[] spriteChildren;
    private ColorObstacle[] obstacleChildren;
    /// <summary>
    /// Holds every TrailRenderer under each child, inactive ones included, so that moveChild can
    /// clear them after a large jump.
    /// </summary>
    private TrailRenderer[][] childTrails;
    [Tooltip("Set this to have the children turn to follow the path")]
    public bool autoFacing = false;

    public enum PathType {
        Sine,
        Circle,
        Square,
        Star,
        HalfSquare,
        HalfSquareSCurve,
        SineLine,
        Line,
        Accordian,
        VerticalLine,
        VerticalLineFade,
    }
    public PathType pathType = PathType.Sine;
    /// <summary>
    /// This is the scale the path routines actually use on this step. updateRadius sets it to
    /// moveScale, or to a value produced between moveScale and moveScaleMax.
    /// </summary>
    Vector2 activeScale = Vector2.one;
    public Vector2 moveScale = Vector2.one;
    public Vector2 moveScaleMax = Vector2.one;
    public Anim.Modes radiusCycleMode = Anim.Modes.EaseInOut;
    public bool radiusCycleReflected = true;
    /// <summary>
    /// This is the time localRadiusTime takes to advance by 1 at controlSpeed 1. Zero turns the
    /// scale oscillation off, and a negative value runs it backwards.
    /// </summary>
    protected float radiusCycleTime = 1f;

    /// <summary>
    /// Each of these is an (x, y) range for radiusCycleTime at one difficulty; instRandom picks a
    /// point between x and y.
    /// </summary>
    public Vector2 radiusCycleEasy = Vector2.zero;
    public Vector2 radiusCycleMed = Vector2.zero;
    public Vector2 radiusCycleHard = Vector2.zero;

    /// <summary>
    /// Star uses this as the number of lobes per turn, and SineLine multiplies its wave angle by
    /// it.
    /// </summary>
    public float starPoints = 4f;
    /// <summary>
    /// Accordian compares this against the X spacing of the children to get its tilt angle.
    /// </summary>
    public float segmentSize = 1f;

    /// <summary>
    /// updateRadius keeps localRadiusTime in [0, 2). localOffsetTime shifts the SineLine wave and
    /// stays within [-1, 1].
    /// </summary>
    float localRadiusTime = 0.5f;
    float localOffsetTime = 0.5f;

    [Tooltip("Fraction of path to fade in/out in Vertical Line Fade mode")]
    public float fadeFraction = 0.1f;

    protected override void init() {
        base.init();
        // The children are captured only here, so children added or reordered later are not picked
        // up.
        var num = transform.childCount;
        children = new Transform[num];
        spriteChildren = new SpriteRenderer[num];
        obstacleChildren = new ColorObstacle[num];
        childRBs = new Rigidbody2D[num];
        childTrails = new TrailRenderer[num][];
        for (var ii = 0; ii < num; ii++) {
            children[ii] = transform.GetChild(ii);
            spriteChildren[ii] = children[ii].GetComponent<SpriteRenderer>();
            obstacleChildren[ii] = children[ii].GetComponent<ColorObstacle>();
            childRBs[ii] = children[ii].GetComponent<Rigidbody2D>();
            childTrails[ii] = children[ii].GetComponentsInChildren<TrailRenderer>(true);
        }
    }

    void OnEnable() {
        // Resets timing on each enable, so the path starts again from startingOffset instead of
        // continuing where it stopped.
        startTime = TimeModel.Instance.fixedTimeSinceLoad(timeChannel);
        cycleLocalTime = 0f;
        curLocalTime = startingOffset;
        localRadiusTime = startingOffset;
        localOffsetTime = startingOffset;
    }

    void Start() { }

    void FixedUpdate() {
        if (!manualUpdates) {
            updatePath();
        }
    }

    public override void performManualUpdate() {
        updatePath();
    }

    public override void updateCycleTime() {
        base.updateCycleTime();
        Vector2 scaleTimes = Vector2.zero;
        // Any difficulty without its own case falls back to the Easy range. Example:
        // radiusCycleMed = (2, 4) with instRandom = 0.25 gives radiusCycleTime = 2.5.
        switch (instDifficulty) {
        case Difficulty.Hard:
            scaleTimes = radiusCycleHard;
            break;
        case Difficulty.Medium:
            scaleTimes = radiusCycleMed;
            break;
        default:
        case Difficulty.Easy:
            scaleTimes = radiusCycleEasy;
            break;
        }
        radiusCycleTime = Mathf.Lerp(scaleTimes.x, scaleTimes.y, instRandom);
    }

    public void updatePath() {
        // Stops updates that arrive before init has filled the child arrays, or while this
        // component is disabled.
        if (!enabled || children == null) {
            return;
        }

        // Time and scale advance before the skip check, so during skipped frames the motion keeps
        // its pace and the children jump to catch up on the next drawn frame. With
        // stopMotionSkipFrame = 2, positions change on one step in three.
        advanceLocalTime();
        updateRadius();
        if (stopMotionSkipFrameRemain > 0) {
            stopMotionSkipFrameRemain--;
            return; // Don't update positions this frame
        }
        else {
            stopMotionSkipFrameRemain = stopMotionSkipFrame;
        }
        // A path type without a case leaves the children where they are.
        switch (pathType) {
        case PathType.Sine:
            updatePathSine();
            break;
        case PathType.SineLine:
            updatePathSineLine();
            break;
        case PathType.Line:
            updatePathLine();
            break;
        case PathType.Circle:
            updatePathCircle();
            break;
        case PathType.Square:
            updatePathSquare();
            break;
        case PathType.Star:
            updatePathStar();
            break;
        case PathType.HalfSquare:
            updatePathHalfSquare();
            break;
        case PathType.HalfSquareSCurve:
            updatePathHalfSquareSCurve();
            break;
        case PathType.Accordian:
            updatePathAccordian();
            break;
        case PathType.VerticalLine:
            updatePathVerticalLine();
            break;
        case PathType.VerticalLineFade:
            updatePathVerticalLineFade();
            break;
        default:
            break;
        }
    }

    void updateRadius() {
        // A zero period would cause a division by zero below, so it is treated as a fixed path at
        // moveScale.
        if (Mathf.Abs(radiusCycleTime) < Mathf.Epsilon) {
            // Not oscillating, set to max size
            activeScale = moveScale;
        }
        else {
            float delta = TimeModel.Instance.fixedDeltaTime(timeChannel) * controlSpeed / radiusCycleTime;
            localRadiusTime += delta;
            // Wraps the time into [0, 2). Positive values use modulo 2, so 2.25 becomes 0.25.
            // Negative values become 2 plus their remainder modulo 1, so -0.3 becomes 1.7.
            if (localRadiusTime < 0f) {
                localRadiusTime = 2f + (localRadiusTime % 1.0f);
            }
            else {
                localRadiusTime = localRadiusTime % 2.0f;
            }
            var minScale = new Vector3(moveScale.x, moveScale.y, 0);
            var maxScale = new Vector3(moveScaleMax.x, moveScaleMax.y, 0);
            // updateVectorWithTime produces the scale from the wrapped time, the two end scales,
            // radiusCycleMode and radiusCycleReflected; only its x and y are kept.
            var scaleF = updateVectorWithTime(localRadiusTime, radiusCycleMode, radiusCycleReflected, minScale, maxScale);
            activeScale = new Vector2(scaleF.x, scaleF.y);
        }
        // moveOffsetSpeed moves only the wave phase. Values past 1 or -1 are wrapped by modulo 1,
        // so 1.2 becomes 0.2 and -1.2 becomes -0.2.
        if (Mathf.Abs(moveOffsetSpeed) > 0f) {
            float delta = TimeModel.Instance.fixedDeltaTime(timeChannel) * controlSpeed * moveOffsetSpeed;
            localOffsetTime += delta;
            if (localOffsetTime > 1f) {
                localOffsetTime %= 1f;
            }
            else if (localOffsetTime < -1f) {
                localOffsetTime %= 1f;
            }
        }
    }

    /// <summary>
    /// Since sin(a)·cos(a) is half of sin(2a), y goes through two periods per turn while x goes
    /// through one, which traces a figure-eight. Each child is offset by 1/n of a turn; with 4
    /// children the phases are 0, 0.25, 0.5 and 0.75.
    /// </summary>
    void updatePathSine() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            float angAll = 2f * Mathf.PI * curLocalTime;
            for (var ii = 0; ii < children.Length; ii++) {
                var angI = 2f * Mathf.PI * curPct + angAll;
                var ang = angI;
                moveChild(ii, new Vector2(activeScale.x * Mathf.Cos(angI), activeScale.y * Mathf.Sin(ang) * Mathf.Cos(ang)));
                curPct += intv;
            }
        }
    }

    void updatePathSineLine() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            float angAll = 2f * Mathf.PI * curLocalTime;
            for (var ii = 0; ii < children.Length; ii++) {
                // With looping, a child wraps back to the left end. Without it, the child stops at
                // either end, and the 0.9999 cap keeps the value below 1, the same range the
                // looping branch gives. offI then runs from -1 up to just under 1.
                var offPctI = looping ? ((curPct + curLocalTime) % 1f) : Mathf.Clamp(curPct + curLocalTime, 0f, 0.9999f);
                var offI = Mathf.LerpUnclamped(-1f, 1f, offPctI);
                // localOffsetTime adds one more phase shift to the wave, on top of the shift that
                // comes from time.
                var angI = 2f * Mathf.PI * (curPct + localOffsetTime) + angAll;
                var ang = angI;
                moveChild(ii, new Vector2(activeScale.x * offI, activeScale.y * Mathf.Sin(ang * starPoints)));
                curPct += intv;
            }
        }
    }

    void updatePathCircle() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            float angAll = 2f * Mathf.PI * curLocalTime;
            for (var ii = 0; ii < children.Length; ii++) {
                var angI = 2f * Mathf.PI * curPct + angAll;
                var ang = angI;
                // x = sin and y = cos, so phase 0 sits at the top, (0, scale.y), and rising phase
                // moves clockwise around the ellipse.
                moveChild(ii, new Vector2(activeScale.x * Mathf.Sin(angI), activeScale.y * Mathf.Cos(ang)));
                curPct += intv;
            }
        }
    }

    void updatePathSquare() {
        if (!inRange) {
            return;
        }
        if (children.Length <= 0) {
            return;
        }

        var intv = 1f / children.Length;
        float curPct = 0;
        for (var ii = 0; ii < children.Length; ii++) {
            // pt is this child's position along the loop, in [0, 1).
            var pt = (curPct + curLocalTime) % 1f;
            if (pt < 0f) {
                // for negative time, shift up before doing the modulo operation
                pt += 1f;
            }
            var ptp = pt;
            var srcPoint1 = Vector2.zero;
            var srcPoint2 = Vector2.zero;
            // Each quarter of the loop is one side: ptBin picks the side and ptLocal is the
            // progress along it. These Vector2 values are (from, to) pairs for a single axis, not
            // points. For X, bin 0 runs from 1 to -1 and bin 2 runs from -1 to 1.
            var ptLocal = pt * 4f;
            var ptBin = Mathf.FloorToInt(pt * 4f);
            ptLocal -= ptBin;
            switch (ptBin) {
            case 0:
                srcPoint1 = new Vector2(1, -1);
                break;
            case 1:
                srcPoint1 = new Vector2(-1, -1);
                break;
            case 2:
                srcPoint1 = new Vector2(-1, 1);
                break;
            default:
            case 3:
                srcPoint1 = new Vector2(1, 1);
                break;
            }
            // For Y, bin 1 runs from -1 to 1 and bin 3 from 1 to -1. The loop therefore goes
            // (1,-1), (-1,-1), (-1,1), (1,1) and back. Example: pt = 0.375 is halfway through bin
            // 1, which gives (-scale.x, 0).
            var ptpLocal = ptp * 4f;
            var ptpBin = Mathf.FloorToInt(ptp * 4f);
            ptpLocal -= ptpBin;
            switch (ptpBin) {
            case 0:
                srcPoint2 = new Vector2(-1, -1);
                break;
            case 1:
                srcPoint2 = new Vector2(-1, 1);
                break;
            case 2:
                srcPoint2 = new Vector2(1, 1);
                break;
            default:
            case 3:
                srcPoint2 = new Vector2(1, -1);
                break;
            }
            moveChild(ii, new Vector2(activeScale.x * Mathf.Lerp(srcPoint1.x, srcPoint1.y, ptLocal),
                                      activeScale.y * Mathf.Lerp(srcPoint2.x, srcPoint2.y, ptpLocal)));
            curPct += intv;
        }
    }

    /// <summary>
    /// Moves children along three sides of a rectangle, fading them in on the first side and out on
    /// the last. Each side's share of the cycle is proportional to its length.
    /// </summary>
    void updatePathHalfSquare() {
        if (!inRange) {
            return;
        }
        if (children.Length <= 0) {
            return;
        }

        var intv = 1f / children.Length;
        float curPct = 0;
        var edgeFade = 0.9f; // 0.9 = ball can clip to top edge
        var easeRatio = 0.5f;
        // xsize is the cycle fraction for a horizontal run of width 2·scale.x, and ysize the
        // fraction for a vertical run of height 2·scale.y; two horizontal runs plus one vertical
        // run add up to 1. Example: scale (1, 1) gives yscale = 6, each fraction = 1/3 and pm1 =
        // 2/3.
        var yscale = 4f * activeScale.x + 2f * activeScale.y;
        var xsize = 2f*activeScale.x / yscale;
        var ysize = 2f*activeScale.y / yscale;
        var pm1 = xsize + ysize;
        for (var ii = 0; ii < children.Length; ii++) {
            var pt = (curPct + curLocalTime) % 1f;
            if (pt < 0f) {
                // for negative time, shift up before doing the modulo operation
                pt += 1f;
            }
            // Top/Bottom
            var t = Mathf.Lerp(Anim.getPct(pt, 1.0f, Anim.Modes.Linear), Anim.getPct(pt, 1.0f, Anim.Modes.EaseInOut), easeRatio);
            // X follows t, an even mix of linear and EaseInOut progress, while Y below follows
            // plain pt, so the corners in X and Y need not line up. X goes from -1 to 1, holds at
            // 1, then returns from 1 to -1.
            var srcPoint1 = Vector2.zero;
            var movePct1 = 0f;
            if (t < xsize) {
                srcPoint1 = new Vector2(-1, 1);
                movePct1 = t / xsize;
            }
            else if (t < pm1) {
                srcPoint1 = new Vector2(1, 1);
                movePct1 = (t - xsize) / ysize;
            }
            else {
                srcPoint1 = new Vector2(1, -1);
                movePct1 = (t - pm1) / xsize;
            }
            var fadePct1 = 1f;
            var fadePct2 = 1f;
            var srcPoint2 = Vector2.zero;
            // Y runs from -1 to -0.9, then from -0.9 to 0.9, then from 0.9 to 1. Alpha rises with
            // progress on the first run, stays at 1 on the second and falls on the third.
            if (pt < xsize) {
                // Left
                fadePct2 = Anim.getPct(pt, xsize, Anim.Modes.Linear);
                fadePct1 = fadePct2;
                srcPoint2 = new Vector2(-1, -edgeFade);
            }
            else if (pt < pm1) {
                // Right
                fadePct2 = (pt - xsize) / ysize;
                fadePct1 = 1f;
                srcPoint2 = new Vector2(-edgeFade, edgeFade);
            }
            else {
                // Bottom
                fadePct2 = Anim.getPct(pt - pm1, xsize, Anim.Modes.Linear);
                fadePct1 = 1f - fadePct2;
                srcPoint2 = new Vector2(edgeFade, 1);
            }
            fadeChild(ii, fadePct1);
            moveChild(ii, new Vector2(activeScale.x * Mathf.Lerp(srcPoint1.x, srcPoint1.y, movePct1),
                                      activeScale.y * Mathf.Lerp(srcPoint2.x, srcPoint2.y, fadePct2)));
            curPct += intv;
        }
    }

    /// <summary>
    /// Uses the same timing and Y runs as updatePathHalfSquare, but each horizontal run covers only
    /// half the width: X goes -1 to 0, holds at 0 while Y crosses, then goes 0 to 1. Here 2·xsize +
    /// ysize = 1, so scale (1, 1) gives xsize = 0.25 and ysize = 0.5.
    /// </summary>
    void updatePathHalfSquareSCurve() {
        if (!inRange) {
            return;
        }
        if (children.Length <= 0) {
            return;
        }

        var intv = 1f / children.Length;
        float curPct = 0;
        var edgeFade = 0.9f; // 0.9 = ball can clip to top edge
        var easeRatio = 0.5f;
        var yscale = 2f * activeScale.x + 2f * activeScale.y;
        var xsize = activeScale.x / yscale;
        var ysize = 2f*activeScale.y / yscale;
        var pm1 = xsize + ysize;
        for (var ii = 0; ii < children.Length; ii++) {
            var pt = (curPct + curLocalTime) % 1f;
            if (pt < 0f) {
                // for negative time, shift up before doing the modulo operation
                pt += 1f;
            }
            // Top/Bottom
            var t = Mathf.Lerp(Anim.getPct(pt, 1.0f, Anim.Modes.Linear), Anim.getPct(pt, 1.0f, Anim.Modes.EaseInOut), easeRatio);
            var srcPoint1 = Vector2.zero;
            var movePct1 = 0f;
            if (t < xsize) {
                srcPoint1 = new Vector2(-1, 0);
                movePct1 = t / xsize;
            }
            else if (t < pm1) {
                srcPoint1 = new Vector2(0, 0);
                movePct1 = (t - xsize) / ysize;
            }
            else {
                srcPoint1 = new Vector2(0, 1);
                movePct1 = (t - pm1) / xsize;
            }
            var fadePct1 = 1f;
            var fadePct2 = 1f;
            var srcPoint2 = Vector2.zero;
            if (pt < xsize) {
                // Left
                fadePct2 = Anim.getPct(pt, xsize, Anim.Modes.Linear);
                fadePct1 = fadePct2;
                srcPoint2 = new Vector2(-1, -edgeFade);
            }
            else if (pt < pm1) {
                // Right
                fadePct2 = (pt - xsize) / ysize;
                fadePct1 = 1f;
                srcPoint2 = new Vector2(-edgeFade, edgeFade);
            }
            else {
                // Bottom
                fadePct2 = Anim.getPct(pt - pm1, xsize, Anim.Modes.Linear);
                fadePct1 = 1f - fadePct2;
                srcPoint2 = new Vector2(edgeFade, 1);
            }
            // Unlike fadeChild, this writes alpha straight to the SpriteRenderer even when a
            // ColorObstacle is present.
            if (spriteChildren[ii] != null) {
                spriteChildren[ii].color = Colors.alpha(spriteChildren[ii].color, fadePct1);
            }
            moveChild(ii, new Vector2(activeScale.x * Mathf.Lerp(srcPoint1.x, srcPoint1.y, movePct1),
                                      activeScale.y * Mathf.Lerp(srcPoint2.x, srcPoint2.y, fadePct2)));
            curPct += intv;
        }
    }

    void updatePathStar() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            float angAll = 2f * Mathf.PI * curLocalTime;
            for (var ii = 0; ii < children.Length; ii++) {
                var angI = 2f * Mathf.PI * curPct + angAll;
                var angX = angI;
                var angY = angI;
                // The radius swings with sin(starPoints·angle). It equals scale.x where the sine
                // is 0, scale.y at the peaks and 2·scale.x − scale.y at the troughs, so starPoints
                // = 4 gives four long and four short lobes per turn. Example: scale (1, 2) gives
                // radii from 0 to 2.
                var scale = Mathf.LerpUnclamped(activeScale.x, activeScale.y, Mathf.Sin(starPoints*angI));
                moveChild(ii, new Vector2(Mathf.Sin(angX), Mathf.Cos(angY)) * scale);
                curPct += intv;
            }
        }
    }

    void updatePathAccordian() {
        // bounded by size of tunnel/play area, so need to cap X spacing at minimum, just adjust angle
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            // Example: scale.x = 2 with 4 children gives xmind = 1, and segmentSize = 2 then gives
            // acos(0.5) = 60 degrees. A segment shorter than the spacing cannot span it, so the
            // angle is 0.
            var xdiff = activeScale.x * 2f; // total amount X is going to cover
            var xmind = xdiff / children.Length; // size of going from end to end
            var ydiff = segmentSize;
            var ydegc = ydiff < xmind ? 0f : Mathf.Acos(xmind / ydiff) * Mathf.Rad2Deg; // convert from rad to degrees
            var ydeg = ydegc;
            for (var ii = 0; ii < children.Length; ii++) {
                var offPct = (curPct + curLocalTime) % 1f;
                var off = Mathf.LerpUnclamped(-1f, 1f, offPct);
                // Children ride a horizontal line at height scale.y, wrapping from right back to
                // left, and alternate between +ydeg and −ydeg to form a zigzag.
                moveChild(ii, new Vector2(activeScale.x * off, activeScale.y));
                rotateChild(ii, ydeg);
                ydeg = -ydeg; // Flip direction every iteration
                curPct += intv;
            }
        }
    }

    void updatePathLine() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            for (var ii = 0; ii < children.Length; ii++) {
                var offPct = looping ? ((curPct + curLocalTime) % 1f) : Mathf.Clamp(curPct + curLocalTime, 0f, 0.9999f);
                var off = Mathf.LerpUnclamped(-1f, 1f, offPct);
                // Children slide along y = scale.y from −scale.x towards +scale.x. Without
                // looping, children whose offset passes an end are all clamped to that end.
                moveChild(ii, new Vector2(activeScale.x * off, activeScale.y));
                curPct += intv;
            }
        }
    }

    void updatePathVerticalLine() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            for (var ii = 0; ii < children.Length; ii++) {
                var offPct = looping ? ((curPct + curLocalTime) % 1f) : Mathf.Clamp(curPct + curLocalTime, 0f, 0.9999f);
                var off = Mathf.LerpUnclamped(-1f, 1f, offPct);
                // This is the vertical counterpart of updatePathLine: x stays fixed at scale.x and
                // y runs upward from −scale.y.
                moveChild(ii, new Vector2(activeScale.x, activeScale.y * off));
                curPct += intv;
            }
        }
    }

    void updatePathVerticalLineFade() {
        if (!inRange) {
            return;
        }
        if (children.Length > 0) {
            var intv = 1f / children.Length;
            float curPct = 0;
            for (var ii = 0; ii < children.Length; ii++) {
                var offPct = looping ? ((curPct + curLocalTime) % 1f) : Mathf.Clamp(curPct + curLocalTime, 0f, 0.9999f);
                var off = Mathf.LerpUnclamped(-1f, 1f, offPct);
                moveChild(ii, new Vector2(activeScale.x, activeScale.y * off));
                // Alpha ramps over the first and last fadeFraction of the run. With fadeFraction =
                // 0.1, offPct = 0.05 gives 0.5, offPct = 0.5 gives 1, and offPct = 0.95 gives 0.5.
                var fadeEdge = 1f - fadeFraction;
                var fadeIn = 1f;
                if (offPct < fadeFraction) {
                    fadeIn = Mathf.Clamp01(offPct / fadeFraction);
                }
                else if (offPct > fadeEdge) {
                    fadeIn = Mathf.Clamp01(1f - (offPct - fadeEdge) / fadeFraction);
                }
                fadeChild(ii, fadeIn);
                curPct += intv;
            }
        }
    }

    /// <summary>
    /// Sets the z rotation in degrees: on the Rigidbody2D when the child has one, otherwise on the
    /// local Euler angles.
    /// </summary>
    void rotateChild(int i, float ang) {
        if (childRBs[i] != null) {
            childRBs[i].rotation = ang;
        }
        else {
            children[i].localEulerAngles = new Vector3(0f, 0f, ang);
        }
    }

    void moveChild(int i, Vector2 localPos) {
        // diff is the step from the child's current local position; it drives both the facing and
        // the trail clearing.
        var diff = localPos - new Vector2(children[i].localPosition.x, children[i].localPosition.y);
        // Very small steps give unstable angles, and steps of 1 or more count as jumps, such as a
        // wrap from one end of a line to the other; neither kind turns the child.
        bool isValidMovement = diff.magnitude > 0.01f && diff.magnitude < 1.0f;
        if (autoFacing && isValidMovement) {
            // while playing, child can be bounced to opposite edge, or huge movements
            float ang = Vector2.SignedAngle(Vector2.right, diff);
            children[i].localEulerAngles = new Vector3(0f, 0f, ang);
        }
        // Clearing the trails stops a jump from leaving a streak across the path.
        if (diff.magnitude >= 1.0f) {
            foreach (var trail in childTrails[i]) {
                trail.Clear();
            }
        }
        // localPos is in the parent's space. With a Rigidbody2D it is converted to world space for
        // MovePosition, which applies the move during the physics step.
        if (childRBs[i] != null) {
            // Use Rigidbody2D alone if provided
            childRBs[i].MovePosition(children[i].parent.TransformPoint(localPos));
        }
        else {
            // Use Transform for movement and collision
            children[i].localPosition = new Vector3(localPos.x, localPos.y, 0f);
        }
    }

    /// <summary>
    /// Does nothing when the child has no SpriteRenderer. When a ColorObstacle is present, its
    /// setAlpha is used instead of editing the sprite color.
    /// </summary>
    void fadeChild(int i, float alphaPct) {
        if (spriteChildren[i] != null) {
            if (obstacleChildren[i] == null) {
                spriteChildren[i].color = Colors.alpha(spriteChildren[i].color, alphaPct);
            }
            else {
                obstacleChildren[i].setAlpha(alphaPct);
            }
        }
    }
}
