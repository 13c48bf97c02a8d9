/*
 * End section that adds paddle and ball offset vectors to the base end item.
 */
using UnityEngine;

public class LevelItemEndRebound : Tether.LevelItemEnd {
    public Vector3 paddleOffset;
    public Vector3 ballOffset;
}
