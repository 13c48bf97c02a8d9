/*
 * Brick obstacle that counts hits against hitsMax, swaps damage sprites as hits land, and reports
 * ball contacts to a collide-game delegate. Each enabled brick adds itself to a static set, so the
 * static helpers can rewire delegates or reset every live brick at once. Collisions and triggers
 * call the delegate's ballHitBrick or ballHitBoundary depending on the two boundary flags. addHit
 * only reports whether the brick should die; hiding it is a separate forceKill call. Powerup
 * limits come from the inspector or from a layout entry's Vector4, where each slot holds an enum
 * value plus one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelItemBrick : Tether.LevelItem {
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, so it holds only enabled bricks. The static
    /// helpers iterate it with foreach, so enabling or disabling a brick inside those loops would
    /// change the set mid-enumeration and throw.
    /// </summary>
    public static HashSet<LevelItemBrick> ActiveBricks = new HashSet<LevelItemBrick>();

    [Header("How many shots can a brick take")]
    public int hitsMax = 4;
    /// <summary>
    /// Set from endlessForceSwitch on enable. updateFromEntry changes it only for the four plain
    /// color presets. Read through getColorType.
    /// </summary>
    private ColorModel.Preset colorType = ColorModel.Preset.Blue;

    [Header("Brick sprite and its damage states")]
    public SpriteRenderer sprite;
    public SpriteRenderer[] sprites;
    /// <summary>
    /// Index 0 is the undamaged image applied by resetContacts; index n is shown after n hits while
    /// still below hitsMax. With 4 entries and hitsMax 4, hits 1 to 3 show entries 1 to 3 and the
    /// fourth hit kills.
    /// </summary>
    public Sprite[] breakSprites;
    /// <summary>
    /// Cumulative damage since the last resetContacts. Boundary bricks still accumulate it but
    /// never die.
    /// </summary>
    private int hitsTaken;

    [Header("Spawning powerups")]
    [Tooltip("Turn this on to force a powerup to spawn every time")]
    public bool forcePowerup;
    [Tooltip("Leave this empty to allow any powerup. Make a specific list to limit the options.")]
    public Tether.Collectible.Type[] limitPowerupTypes;

    [HideInInspector]
    public ICollideGameDelegate gameDelegate;
    public bool isBoundary = false;
    public bool isInternalBoundary = false;

    /// <summary>
    /// Gives the same delegate to every registered brick.
    /// </summary>
    public static void setAllDelegates(ICollideGameDelegate newDel) {
        foreach(LevelItemBrick br in ActiveBricks) {
            br.setupDelegate(newDel);
        }
    }
    /// <summary>
    /// Calls reset on each enabled brick, which restores hits, the undamaged image and visibility.
    /// </summary>
    public static void respawnAll() {
        foreach(LevelItemBrick br in ActiveBricks) {
            br.reset();
        }
    }

    private void OnEnable() {
        colorType = endlessForceSwitch;
        // Colliders are linked and renderers found before the brick registers, so any brick
        // reached through ActiveBricks already has both.
        mTransform = transform;
        setupColliders(gameObject);
        setupSprites();
        ActiveBricks.Add(this);
    }
    private void OnDisable() {
        ActiveBricks.Remove(this);
    }
    /// <summary>
    /// Points every LevelItemCollider on obj or below it back to this brick. Inactive children are
    /// skipped by the default GetComponentsInChildren.
    /// </summary>
    private void setupColliders(GameObject obj) {
        LevelItemCollider[] cols = obj.GetComponentsInChildren<LevelItemCollider>();
        if(cols != null && cols.Length > 0) {
            foreach(LevelItemCollider col in cols) {
                col.parent = this;
            }
        }
    }

    /// <summary>
    /// Looks on the object and below it first, then on the object and above it. Returns null when
    /// no brick is found.
    /// </summary>
    public static LevelItemBrick getBrick(GameObject component) {
        LevelItemBrick brick = null;
        brick = component.GetComponentInChildren<LevelItemBrick>();
        if(brick == null) {
            brick = component.GetComponentInParent<LevelItemBrick>();
            if(brick == null) {
                brick = component.GetComponentInChildren<LevelItemBrick>();
            }
        }
        return brick;
    }

    /// <summary>
    /// Restores the hit count and first damage image and re-activates all sprites, even on boundary
    /// bricks.
    /// </summary>
    public override void reset() {
        base.reset();
        resetContacts();
        resetAnimations();
    }
    public override void updateColors() {
        base.updateColors();
        updateSpriteColor();
    }

    protected override void startInstance() {
        setupDelegate();
        if(!isBoundary) {
            // Boundary bricks skip the contact reset at start, so their sprite state is left as
            // authored.
            resetContacts();
        }
    }
    private void resetContacts() {
        hitsTaken = 0;
        // breakSprites is read here without a null check, so it must be assigned. Boundaries, and
        // bricks with no break images, keep their current image.
        if(!isBoundary && breakSprites.Length > 0) {
            setAllSpriteImages(breakSprites[0]);
        }
        enableAllSprites();
    }

    /// <summary>
    /// Only when the sprites array is empty does it fall back to a renderer on this object, then on
    /// a child. The result is then tinted by updateSpriteColor.
    /// </summary>
    protected void setupSprites() {
        if(sprites == null || sprites.Length < 1) {
            if(sprite == null) {
                sprite = GetComponent<SpriteRenderer>();
            }
            if(sprite == null) {
                sprite = GetComponentInChildren<SpriteRenderer>();
            }
        }
        updateSpriteColor();
    }

    private void updateSpriteColor() {
        if(!isBoundary) {
            // Only the four plain presets recolor. Any other preset, such as Random3, leaves the
            // renderers' existing colors.
            switch(endlessForceSwitch) {
                case ColorModel.Preset.Blue:
                case ColorModel.Preset.Gold:
                case ColorModel.Preset.Pink:
                case ColorModel.Preset.Purple:
                    setAllSpriteColors(ColorModel.getColor(endlessForceSwitch));
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// An explicit delegate wins. With null, it falls back to GameModeControllerBrick.instance. If
    /// neither is available, the current delegate is kept.
    /// </summary>
    public void setupDelegate(ICollideGameDelegate newDel = null) {
        if(newDel != null) {
            gameDelegate = newDel;
        } else if(GameModeControllerBrick.instance != null) {
            gameDelegate = GameModeControllerBrick.instance;
        }
    }

    /// <summary>
    /// The base applies the entry first, then the brick snaps to startPos. Nullable entry fields
    /// override only when present, so absent fields keep their previous values.
    /// </summary>
    public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
        base.updateFromEntry(entry);
        transform.position = startPos;
        switch(endlessForceSwitch) {
            case ColorModel.Preset.Blue:
            case ColorModel.Preset.Gold:
            case ColorModel.Preset.Pink:
            case ColorModel.Preset.Purple:
                colorType = endlessForceSwitch;
                updateSpriteColor();
                break;
            default:
                break;
        }
        if(entry != null) {
            if(entry.forcePowerup != null) {
                forcePowerup = entry.forcePowerup.Value;
            }
            if(entry.powerupArray != null) {
                setPowerupsFromVector(entry.powerupArray.Value);
            }
        }
    }

    /// <summary>
    /// count is one past the last positive component, and each used slot becomes its rounded value
    /// minus one. For example, (3, 1, 0, 0) gives count 2 and types 2 and 0. If no component is
    /// positive, the limit is cleared to null.
    /// </summary>
    private void setPowerupsFromVector(Vector4 vec) {
        int count = 0;
        if(vec.w > 0f) {
            count = 4;
        } else if(vec.z > 0f) {
            count = 3;
        } else if(vec.y > 0f) {
            count = 2;
        } else if(vec.x > 0f) {
            count = 1;
        } else {
            limitPowerupTypes = null;
        }
        if(count > 0) {
            limitPowerupTypes = new Tether.Collectible.Type[count];
            if(count > 0) {
                limitPowerupTypes[0] = (Tether.Collectible.Type)(Mathf.RoundToInt(vec.x) - 1);
            }
            if(count > 1) {
                limitPowerupTypes[1] = (Tether.Collectible.Type)(Mathf.RoundToInt(vec.y) - 1);
            }
            if(count > 2) {
                limitPowerupTypes[2] = (Tether.Collectible.Type)(Mathf.RoundToInt(vec.z) - 1);
            }
            if(count > 3) {
                limitPowerupTypes[3] = (Tether.Collectible.Type)(Mathf.RoundToInt(vec.w) - 1);
            }
        }
    }

    /// <summary>
    /// Inverse of setPowerupsFromVector. Each type is stored as its enum value plus one, so zero
    /// marks an unused slot; types beyond the fourth are dropped. Types {2, 0} give (3, 1, 0, 0),
    /// which decodes back to the same pair.
    /// </summary>
    public Vector4 getPowerupVector() {
        Vector4 vec = Vector4.zero;
        if(limitPowerupTypes != null) {
            if(limitPowerupTypes.Length > 0) {
                vec.x = 1f + (int)limitPowerupTypes[0];
            }
            if(limitPowerupTypes.Length > 1) {
                vec.y = 1f + (int)limitPowerupTypes[1];
            }
            if(limitPowerupTypes.Length > 2) {
                vec.z = 1f + (int)limitPowerupTypes[2];
            }
            if(limitPowerupTypes.Length > 3) {
                vec.w = 1f + (int)limitPowerupTypes[3];
            }
        }
        return vec;
    }

    public ColorModel.Preset getColorType() {
        return colorType;
    }

    public void OnCollisionEnter2D(Collision2D coll) {
        collisionEnter(coll, gameObject);
    }
    /// <summary>
    /// Only ColorBall contacts count. Both boundary kinds report a boundary hit, and no damage is
    /// applied on this path.
    /// </summary>
    public override void collisionEnter(Collision2D coll, GameObject obj) {
        if(coll.gameObject != null) {
            ColorBall ball = coll.gameObject.GetComponent<ColorBall>();
            if(ball != null) {
                if(isBoundary || isInternalBoundary) {
                    gameDelegate.ballHitBoundary(ball, this);
                } else {
                    gameDelegate.ballHitBrick(ball, this);
                }
            }
        }
    }
    /// <summary>
    /// An outer boundary reports and stops. An internal boundary reports a boundary hit and then
    /// falls through, so the delegate also receives brickDamaged (when the ball has an
    /// ObstacleDamageModel) and then ballHitBrick, in that order.
    /// </summary>
    public void ballHitTrigger(ColorBall ball) {
        if(isBoundary) {
            gameDelegate.ballHitBoundary(ball, this);
            return;
        } else if(isInternalBoundary) {
            gameDelegate.ballHitBoundary(ball, this);
        }
        ObstacleDamageModel dmgModel = ball.GetComponent<ObstacleDamageModel>();
        if(dmgModel != null) {
            gameDelegate.brickDamaged(this, dmgModel);
        }
        gameDelegate.ballHitBrick(ball, this);
    }
    public override void triggerEnter(Collider2D other, Collider2D col) { }
    /// <summary>
    /// Damage is added before the boundary check. Example with hitsMax 4: three single hits leave
    /// hitsTaken at 3 and show breakSprites[3]; a damage-2 hit from 3 reaches 5 and returns true.
    /// The caller must hide the brick itself.
    /// </summary>
    public bool addHit(bool forceKill, int damage = 1) {
        hitsTaken += damage;
        if(isBoundary) {
            //Do nothing. A boundary brick cannot be destroyed
            return false;
        } else {
            if(forceKill || hitsTaken >= hitsMax) {
                //Kill this brick
                return true;
            } else {
                // With fewer break images than hits, the last shown image stays.
                if(hitsTaken < breakSprites.Length) {
                    setAllSpriteImages(breakSprites[hitsTaken]);
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Only deactivates the sprite objects; hitsTaken, colliders and set membership are untouched.
    /// resetContacts re-activates the sprites.
    /// </summary>
    public void forceKill() {
        disableAllSprites();
    }

    /// <summary>
    /// Prefers the main sprite's position and falls back to the root transform cached in OnEnable.
    /// </summary>
    public Vector3 getBrickPosition() {
        if(sprite != null) {
            return sprite.transform.position;
        } else {
            return mTransform.position;
        }
    }

    /// <summary>
    /// Every entry of sprites must be non-null, since each one is written without a check.
    /// </summary>
    private void setAllSpriteImages(Sprite newSprite) {
        if(sprite != null) {
            sprite.sprite = newSprite;
        }
        if(sprites != null) {
            for(int i = 0; i < sprites.Length; ++i) {
                sprites[i].sprite = newSprite;
            }
        }
    }
    private void setAllSpriteColors(Color newColor) {
        if(sprite != null) {
            sprite.color = newColor;
        }
        if(sprites != null) {
            for(int i = 0; i < sprites.Length; ++i) {
                sprites[i].color = newColor;
            }
        }
    }
    private void enableAllSprites() {
        if(sprite != null) {
            sprite.gameObject.Activate();
        }
        if(sprites != null) {
            for(int i = 0; i < sprites.Length; ++i) {
                sprites[i].gameObject.Activate();
            }
        }
    }
    private void disableAllSprites() {
        if(sprite != null) {
            sprite.gameObject.Deactivate();
        }
        if(sprites != null) {
            for(int i = 0; i < sprites.Length; ++i) {
                sprites[i].gameObject.Deactivate();
            }
        }
    }
    /// <summary>
    /// Parent precedence is the main sprite, then the first non-null sprites entry, then the root.
    /// Parenting with worldPositionStays false and zeroing the local position centres the glow, and
    /// the glow is hidden along with its parent sprite.
    /// </summary>
    public void addPowerupGlow(Transform glow) {
        if(sprite != null) {
            glow.SetParent(sprite.transform, false);
            glow.localPosition = Vector3.zero;
            return;
        } else if(sprites != null) {
            for(int i = 0; i < sprites.Length; ++i) {
                if(sprites[i] != null) {
                    glow.SetParent(sprites[i].transform, false);
                    glow.localPosition = Vector3.zero;
                    return;
                }
            }
        }
        glow.SetParent(mTransform, false);
        glow.localPosition = Vector3.zero;
    }

    void OnDrawGizmosSelected() {
        drawPowerupGizmos();
    }
    void OnDrawGizmos() {
        drawPowerupGizmos();
    }
    /// <summary>
    /// Only forced powerups draw anything. The rocket icon appears only when the limit is exactly
    /// one rocket type; every other case draws the generic icon, plus a 0.15 wire sphere.
    /// </summary>
    private void drawPowerupGizmos() {
        if(forcePowerup) {
            if(limitPowerupTypes != null && limitPowerupTypes.Length == 1 && limitPowerupTypes[0] == Tether.Collectible.Type.BrickPowerupRocket) {
                Gizmos.color = Colors.orange();
                Gizmos.DrawIcon(transform.position, "gizmo-rocket");
            } else {
                Gizmos.color = Colors.green();
                Gizmos.DrawIcon(transform.position, "gizmo-powerup");
            }
            Gizmos.DrawWireSphere(transform.position, 0.15f);
        }
    }
}
