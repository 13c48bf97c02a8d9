/*
 * Start-of-level section that reports isStart, ignores alpha changes, and can drive a travelling
 * transparency wave over other level items. In On mode, each frame advances a looping clock on the
 * level time channel and gives each included item an alpha from BlendABC. The clock is offset by
 * transparencyObstacleStep for each included item, so the fade ripples along the sorted items.
 * Layout entries can override the mode, step and cycle timings; a null entry is ignored.
 */
using UnityEngine;
using Tether;

namespace Tether {
    public class LevelItemStart : LevelItem {
        public enum TransparencyMode {
            Off,
            On
        }
        public Tether.LevelItemStart.TransparencyMode transparencyMode = Tether.LevelItemStart.TransparencyMode.Off;
        public float transparencyObstacleStep = 0f;
        private float transLocalTime = 0f;

        [Header("Start title params")]
        public GameObject titleParent;
        [Tooltip("Time On, Time Off, Time to Blend")]
        public Vector3 transCycleOnOffBlend = new Vector3(1f, 1f, 0.3f);
        public Vector3 titleOffset = Vector3.zero;

        [Header("Start position")]
        public Vector3 ballOffset = Vector3.zero;

        public override bool isStart {
            get {
                return true;
            }
        }

        private void Start() {

        }

        void Update() {
            switch(transparencyMode) {
                case Tether.LevelItemStart.TransparencyMode.On:
                    updateTransparencyLinear();
                break;
                case Tether.LevelItemStart.TransparencyMode.Off:
                default:
                break;
            }
        }

        public virtual Vector3 getTitlePosition() {
            return transform.TransformPoint(titleOffset);
        }
        public void hideTitle() {
            titleParent.Deactivate();
        }

        public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
            // A null entry returns before the base update runs, so nothing changes.
            if(entry == null) {
                return;
            }
            base.updateFromEntry(entry);
            if(entry.transparencyMode != null) {
                // The stored integer maps 0 to Off and 1 to On.
                transparencyMode = (Tether.LevelItemStart.TransparencyMode)entry.transparencyMode.Value;
            }
            if(entry.transparencyStep != null) {
                transparencyObstacleStep = entry.transparencyStep.Value;
            }
            if(entry.transparencyBlend != null) {
                transCycleOnOffBlend = entry.transparencyBlend.Value;
            }
        }

        public override void setAlpha(float newAlpha) {
            //Do Nothing
        }

        private void updateTransparencyLinear() {
            // If x plus y is zero, the modulo gives NaN and the clock stays NaN.
            float fullTime = transCycleOnOffBlend.x + transCycleOnOffBlend.y;
            // With x 1 and y 1, fullTime is 2, so a clock of 1.9 plus a delta of 0.2 wraps to 0.1.
            transLocalTime = (transLocalTime + TimeModel.Instance.deltaTime(TimeModel.Channel.Level)) % fullTime;
            SortItems();
            float localTimeOffset = transLocalTime;
            int itemCount = ActiveItems.Count;
            for(int i = 0; i < itemCount; ++i) {
                float alpha = transCycleOnOffBlend.BlendABC(1, 0, localTimeOffset);
                if(ActiveItems[i] != null && ActiveItems[i].transparencyInclude) {
                    ActiveItems[i].setAlpha(alpha);
                    // The offset advances only for included items, so excluded items do not shift
                    // the wave. With step 0.25, fullTime 2 and a clock of 1.9, the first two
                    // included items use 1.9 and 0.15.
                    localTimeOffset = (localTimeOffset + transparencyObstacleStep) % fullTime;
                }
            }
        }
    }
}
