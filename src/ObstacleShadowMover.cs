/*
 * Keeps this object at a fixed world offset from a parent transform on every frame while in range,
 * and gives it a sprite once. Awake picks customShadowParent, defaulting to the transform parent.
 * The offset comes from the small or large value on ObstacleShadowModel, unless
 * overrideShadowOffset keeps the serialized one. OnEnable clears both done-flags, so each enable
 * reads the offset and picks the sprite again.
 */
using System;
using Tether;
using UnityEngine;
using UnityEngine.UI;

// Mover for persistent child item of colorball obstacles
public class ObstacleShadowMover :
    MonoBehaviour,
    IRangeControl {
    
    public Vector3 shadowOffset = new Vector3(0.1f, -0.14f, 0.1f);
    [Header("Global offsets")]
    public bool useSmallShadowOffset = false;
    [Header("Custom offsets - use only when necessary")]
    public bool overrideShadowOffset = false;
    public Transform customShadowParent;

    private Transform mTransform;
    bool shadowUpdated = false;
    bool spriteUpdated = false;

    // FOR RANGE ONLY
    private bool inRange = true;

    void Awake() {
        mTransform = transform;
        if (customShadowParent == null) {
            customShadowParent = transform.parent;
        }
    }

    void OnEnable() {
        shadowUpdated = false;
        spriteUpdated = false;
        updateShadowOffset();
    }

    /// <summary>
    /// Until the model singleton exists, shadowUpdated stays false and Update tries again each
    /// frame.
    /// </summary>
    void updateShadowOffset() {
        if (overrideShadowOffset || shadowUpdated) {
            return;
        }
        if (ObstacleShadowModel.Instance != null) {
            shadowUpdated = true;
            if (useSmallShadowOffset) {
                shadowOffset = ObstacleShadowModel.Instance.shadowOffsetSmall;
            }
            else {
                shadowOffset = ObstacleShadowModel.Instance.shadowOffsetLarge;
            }
        }
    }

    void Update() {
        if (inRange) {
            updateShadowOffset();
            // The offset is added in world space, so rotating or scaling the parent does not
            // change it.
            mTransform.position = customShadowParent.position + shadowOffset;
            if (!spriteUpdated) {
                updateSprite();
            }
        }
    }

    /// <summary>
    /// Sprites are tried in this order: the shadow sprite from the parent's
    /// ObstacleSpriteRandomizer, then this object's own sprite if it already has one, then a copy
    /// of the parent's sprite. A missing SpriteRenderer is logged as an error only when there is no
    /// other Renderer either.
    /// </summary>
    void updateSprite() {
        spriteUpdated = true;
        Sprite spr = null;
        var sprRand = customShadowParent.GetComponent<ObstacleSpriteRandomizer>();
        if (sprRand != null) {
            spr = sprRand.getShadowSprite();
        }
        if (spr == null) {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null) {
                if (!GetComponent<Renderer>()) {
                    Debug.LogErrorFormat("Object {0}/{1} has an Obstacle Shadow Mover, but no sprite renderer!", transform.parent.name, gameObject.name);
                }
                return;
            }
            if (spriteRenderer.sprite != null) {
                return;
            }
            spr = customShadowParent.GetComponent<SpriteRenderer>().sprite;
        }
        Tools.setSprite(this, spr);
    }

    public void setOutOfRange() {
        inRange = false;
    }
    public void setInRange() {
        inRange = true;
    }
}
