/*
 * End-of-level section that reports isEnd, ignores alpha changes, and places its title at
 * titleOffset in its own local space. After instance start and after every layout entry is
 * applied, it clears allowBonusUpgrade on each collectible beneath it.
 */
using UnityEngine;

namespace Tether {
    public class LevelItemEnd : LevelItem {
        public Transform finishLine;
        public Vector3 titleOffset = Vector3.zero;

        public override bool isEnd {
            get {
                return true;
            }
        }

        public override void setAlpha(float newAlpha) {
            //Do Nothing
        }

        public virtual Vector3 getTitlePosition() {
            // TransformPoint applies position, rotation and scale, so the title follows the item.
            return transform.TransformPoint(titleOffset);
        }

        protected override void startInstance() {
            base.startInstance();
            disableStarChildrenAspirations();
        }

        public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
            base.updateFromEntry(entry);
            disableStarChildrenAspirations();
        }

        private void disableStarChildrenAspirations() {
            // Covers this object and its active children.
            Collectible[] cols = gameObject.GetComponentsInChildren<Collectible>();
            if(cols != null) {
                for(int i = 0; i < cols.Length; ++i) {
                    if(cols[i] != null) {
                        cols[i].allowBonusUpgrade = false;
                    }
                }
            }
        }
    }
}
