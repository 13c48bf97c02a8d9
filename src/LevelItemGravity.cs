/*
 * Child references are gathered once, lazily, either at instance start or on the first
 * disableSwitchers call, and each child gets this item as its itemParent. Color-switch
 * collectibles are switched off by despawning them and clearing autoSpawn, and switched back on by
 * the reverse; gravity triggers are toggled through their enabled flag. The layout span runs size
 * units along the local up axis, and visibility is a 2D circle test against the camera.
 */
using UnityEngine;
using System;

/// <summary>
/// Gravity-switch section. It owns the ColorSwitch collectibles and gravity triggers among its
/// children, and can turn them off all at once or near a point.
/// </summary>
public class LevelItemGravity : Tether.LevelItem {

    [NonSerialized] public Tether.Collectible[] collectibles;
    [NonSerialized] public TriggerSwitchGravity[] gravityTriggers;

    /// <summary>
    /// Ensures children are scanned and parented only once. Children added later are not picked up.
    /// </summary>
    private bool refsReady = false;

    protected override void startInstance() {
        initReferences();
    }
    private void initReferences() {
        if(refsReady) {
            return;
        }
        refsReady = true;
        // Includes this object itself and skips inactive children.
        collectibles = GetComponentsInChildren<Tether.Collectible>();
        gravityTriggers = GetComponentsInChildren<TriggerSwitchGravity>();
        for(int i = 0; i < collectibles.Length; ++i) {
            collectibles[i].itemParent = this;
        }
        for(int i = 0; i < gravityTriggers.Length; ++i) {
            gravityTriggers[i].itemParent = this;
        }
    }

    public override void reset() {
        base.reset();
    }
    /// <summary>
    /// Calls initReferences first so it also works before startInstance. enableSwitchers does not,
    /// so before any init it finds null arrays and does nothing.
    /// </summary>
    public void disableSwitchers() {
        initReferences();
        if(collectibles != null) {
            for(int i = 0; i < collectibles.Length; ++i) {
                if(collectibles[i].type == Tether.Collectible.Type.ColorSwitch) {
                    collectibles[i].despawnItem();
                    collectibles[i].autoSpawn = false;
                }
            }
        }
        if(gravityTriggers != null) {
            for(int i = 0; i < gravityTriggers.Length; ++i) {
                gravityTriggers[i].enabled = false;
            }
        }
    }
    public void enableSwitchers() {
        if(collectibles != null) {
            for(int i = 0; i < collectibles.Length; ++i) {
                if(collectibles[i].type == Tether.Collectible.Type.ColorSwitch) {
                    collectibles[i].autoSpawn = true;
                    collectibles[i].spawnItem();
                }
            }
        }
        if(gravityTriggers != null) {
            for(int i = 0; i < gravityTriggers.Length; ++i) {
                gravityTriggers[i].enabled = true;
            }
        }
    }
    /// <summary>
    /// Compares squared distances, including z, and leaves gravity triggers alone. With dist 2,
    /// distSqr is 4, so a switch offset by (1, 1.5, 0), at 3.25, is disabled.
    /// </summary>
    public void disableSwitcherNear(Vector3 pos, float dist) {
        if(collectibles != null) {
            float distSqr = dist * dist;
            for(int i = 0; i < collectibles.Length; ++i) {
                if(collectibles[i].type == Tether.Collectible.Type.ColorSwitch) {
                    if((collectibles[i].mTransform.position - pos).sqrMagnitude <= distSqr) {
                        collectibles[i].despawnItem();
                        collectibles[i].autoSpawn = false;
                    }
                }
            }
        }
    }

    public override Vector3 getPositionEnd(Vector3 layoutDir) {
        // At the origin and unrotated with size 10, this gives (0, 10, 0).
        return mTransform.position + mTransform.up * size;
    }
    public override Vector3 getPositionStart(Vector3 layoutDir) {
        return mTransform.position;
    }
    public override void checkVisibleBounds(ColorSwitchCamera cam, Vector2 camBounds, float tolerance) {
        // A plain sum of radii, compared against the plain magnitude. Z is zeroed so only the 2D
        // distance counts.
        float totalRad = cam.getVisibleRadius() + size + tolerance;
        Vector3 toPos = cam.transform.position - mTransform.position;
        toPos.z = 0f;
        // Example: visible radius 6, size 10 and tolerance 1 give 17, so a camera 15 units away in
        // the plane is in range.
        if(toPos.magnitude <= totalRad) {
            setInRange();
        } else {
            setOutOfRange();
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.HSVToRGB(getVerticalHue(), 1, 1);
        Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaSolid);
        var originalMatrix = Gizmos.matrix;
        // Drawing in local space makes the 8-wide, size-tall box rotate with the item and sit half
        // its height above the pivot. The matrix is restored so the world-space cull sphere and
        // later gizmos are unaffected.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
        Gizmos.matrix = originalMatrix;
        if(cullRad > 0f) {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(cullPos, cullRad);
        }
    }
    void OnDrawGizmos() {
        Gizmos.color = Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f);
        Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaWire);
        var originalMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
        Gizmos.matrix = originalMatrix;
    }
}
