/*
 * Measures the frame rate every frame and, every updateDelay seconds, writes the current rate,
 * running average, min, max and change-from-baseline into six UI Text fields. Update adds each
 * frame's rate to a running average. Snapshot stores that average as a baseline, and later
 * averages are compared with it to give a percent and absolute change. Reset clears the
 * accumulators and the baseline.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;

namespace ZenneDor.SceneOptimizer
{
	public class FPSCounterInternal : MonoBehaviour
	{
		public UI.Text fpsDisplay;
		public UI.Text averageFPSDisplay;
		public UI.Text minFPSDisplay;
		public UI.Text maxFPSDisplay;
		public UI.Text percentDeltaDisplay;
		public UI.Text frameDeltaDisplay;

        /// <summary>
        /// Seconds of scaled game time between text refreshes; the rate is still sampled every
        /// frame.
        /// </summary>
        public float updateDelay = 1.0f;

        private int frameCount = 0;
        private float totalFPS = 0f;
        private float averageFPS = 0f;
        private float percentDelta = 0f;
        private float frameDelta = 0f;
        private float maxFPS = 0f;
        private float minFPS = Mathf.Infinity;
        private float tFrame = 0;
        private float beforeFPS = 0f;
        private float lastFPS = 0f;
        private float lastPercentDelta = 0f;
        private float lastFrameDelta = 0f;
        private float lastMaxFPS = 0f;
        private float lastMinFPS = 0f;
        private float lastAvgFPS = 0f;

        protected virtual void Update()
        {
            // Unscaled delta makes the rate reflect real frame time whatever Time.timeScale is,
            // while tFrame below advances with scaled time.
            var instantFPS = 1.0f / Time.unscaledDeltaTime;
            totalFPS += instantFPS;
            frameCount++;
            averageFPS = totalFPS / frameCount;

            tFrame += Time.deltaTime;

            // The deltas are computed only after Snapshot has set a positive baseline. For
            // example, a baseline of 60 and an average of 66 give a percentDelta of 10 and a
            // frameDelta of 6.
            if (beforeFPS > 0f)
            {
                var amount = averageFPS - beforeFPS;
                percentDelta = (amount / beforeFPS) * 100f;
                frameDelta = averageFPS - beforeFPS;
            }

            if (tFrame >= updateDelay)
            {
                tFrame = 0;
                // Each label is rewritten only when its value has moved by more than 0.01 since
                // the last write, which avoids rebuilding strings and UI on every interval.
                if (Math.Abs(lastFPS - instantFPS) > 0.01f)
                {
                    fpsDisplay.text = "FPS: " + string.Format("{0:0}", instantFPS);
                }
                if (Math.Abs(lastAvgFPS - averageFPS) > 0.01f)
                {
                    averageFPSDisplay.text = "FPS: " + string.Format("{0:0}", averageFPS);
                }
                if (Math.Abs(lastPercentDelta - percentDelta) > 0.01f)
                {
                    percentDeltaDisplay.text = "% Improvement: " + string.Format("{0:0}", percentDelta);
                    percentDeltaDisplay.color = GetDeltaColor(percentDelta);
                }
                if (Math.Abs(lastFrameDelta - frameDelta) > 0.01f)
                {
                    frameDeltaDisplay.text = "Frames Gained: " + string.Format("{0:0}", frameDelta);
                    frameDeltaDisplay.color = GetDeltaColor(frameDelta);
                }
                if (Math.Abs(lastMaxFPS - maxFPS) > 0.01f)
                {
                    maxFPSDisplay.text = "Max: " + string.Format("{0:0}", maxFPS);
                }
                if (Mathf.Abs(lastMinFPS - minFPS) > 0.01f)
                {
                    minFPSDisplay.text = "Min: " + string.Format("{0:0}", minFPS);
                }

                lastFPS = instantFPS;
                lastPercentDelta = percentDelta;
                lastFrameDelta = frameDelta;
                lastMaxFPS = maxFPS;
                lastMinFPS = minFPS;
            }

            // Min and max follow the running average, not single frames. They start only after 100
            // frames since the last reset, so early, unsettled averages are ignored.
            if (averageFPS > maxFPS && frameCount > 100)
            {
                maxFPS = averageFPS;
            }
            if (averageFPS < minFPS && frameCount > 100)
            {
                minFPS = averageFPS;
            }
        }

        /// <summary>
        /// Green for a gain, red for a loss, white for exactly zero.
        /// </summary>
        virtual protected Color GetDeltaColor(float delta)
        {
            if (delta > 0.0f)
            {
                return Color.green;
            }
            if (delta < 0.0f)
            {
                return Color.red;
            }
            return Color.white;
        }

        /// <summary>
        /// averageFPS is not cleared here; Snapshot relies on that, and Update recomputes it from
        /// the fresh totals.
        /// </summary>
        public void Reset()
        {
            beforeFPS = 0;
            percentDelta = 0;
            frameDelta = 0;
            totalFPS = 0;
            frameCount = 0;
            tFrame = 0;

            minFPS = Mathf.Infinity;
            maxFPS = 0;
        }

        /// <summary>
        /// The order matters: Reset clears beforeFPS first, then the pre-reset average becomes the
        /// new baseline. Averaging restarts from zero frames and is compared against that baseline.
        /// </summary>
        public void Snapshot()
        {
            Reset();
            beforeFPS = averageFPS;
        }
	}
}
