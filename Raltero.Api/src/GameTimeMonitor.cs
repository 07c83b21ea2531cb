using UnityEngine;
using System.Collections;

namespace Raltero.Api {
    public class GameTimeMonitor : MonoBehaviour {

        int timeIndex = 0;
        bool cancelled;
        /// <summary>
        /// Minutes between reports. The first ten reports come a minute apart, then every five
        /// minutes, because the index stops at the last entry.
        /// </summary>
        readonly int[] eventTimeIncrements = new[] {
            1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 5
        };

        /// <summary>
        /// Activate the time monitor on the specified game.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        public static GameTimeMonitor Activate(GameObject gameObject)
        {
            // An existing monitor is reused, so Activate on the same object never adds a second
            // one. A cancelled one is started again.
            GameTimeMonitor timeMonitor = gameObject.GetComponent<GameTimeMonitor>();
            if (timeMonitor == null)
            {
                timeMonitor = gameObject.AddComponent<GameTimeMonitor>();
            }
            else if (timeMonitor.cancelled)
            {
                timeMonitor.cancelled = false;
                timeMonitor.Start();
            }
            
            return timeMonitor;
        }
            
        /// <summary>
        /// Cancel this monitor.
        /// </summary>
        public void Cancel()
        {
            // Stops by name, which must match the string used in Start.
            StopCoroutine("GameTimeCoroutine");
            cancelled = true;
        }
            
        void Start()
        {
            StartCoroutine("GameTimeCoroutine");
        }
        
        private IEnumerator GameTimeCoroutine()
        {
            float accumulatedTime = 0;

            while(true)
            {
                // The increment is in minutes: 1 waits 60 seconds and 5 waits 300.
                yield return new WaitForSeconds(eventTimeIncrements[timeIndex] * 60);

                // Counts minutes. After ten reports it reads 10, after the eleventh 15, then 20,
                // 25 and so on.
                accumulatedTime += eventTimeIncrements[timeIndex];
                RalteroApplication.Instance.SendAnalyticsEvent(new PlayTimeGameAnalytic(
                    RalteroApplication.Instance.ActiveGameId,
                    accumulatedTime));

                timeIndex = System.Math.Min(timeIndex + 1, eventTimeIncrements.Length - 1);
            }
        }
    }
}
